using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BMSBatteryDAL
{
    /// <summary>
    /// INI 文件读写（托管实现，UTF-8）
    /// </summary>
    public static class IniConfigHelper
    {
        /// <summary>两参数读写所用的文件</summary>
        public static string filePath = "";

        /// <summary>读 filePath 中的值，不存在返回 noText</summary>
        public static string ReadIniData(string section, string key, string noText)
        {
            return ReadIniData(section, key, noText, filePath);
        }

        /// <summary>写值到 filePath</summary>
        public static bool WriteIniData(string section, string key, string value)
        {
            return WriteIniData(section, key, value, filePath);
        }

        /// <summary>读值，文件、节或键不存在返回 noText</summary>
        public static string ReadIniData(string section, string key, string noText, string path)
        {
            try
            {
                if (!File.Exists(path)) return noText;
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                int start = FindSection(lines, section);
                if (start < 0) return noText;
                for (int i = start + 1; i < lines.Length && !IsSection(lines[i]); i++)
                {
                    string value;
                    if (KeyMatch(lines[i], key, out value)) return value;
                }
                return noText;
            }
            catch
            {
                return noText;
            }
        }

        /// <summary>写值，保留其他内容；缺少的文件、目录、节、键会被创建</summary>
        public static bool WriteIniData(string section, string key, string value, string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
                string line = key + "=" + value;
                int start = FindSection(lines.ToArray(), section);
                if (start < 0)
                {
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0) lines.Add("");
                    lines.Add("[" + section + "]");
                    lines.Add(line);
                }
                else
                {
                    int last = start;
                    int i = start + 1;
                    for (; i < lines.Count && !IsSection(lines[i]); i++)
                    {
                        string old;
                        if (KeyMatch(lines[i], key, out old)) break;
                        if (lines[i].Trim().Length > 0) last = i;
                    }
                    if (i < lines.Count && !IsSection(lines[i])) lines[i] = line;
                    else lines.Insert(last + 1, line);
                }
                File.WriteAllLines(path, lines, new UTF8Encoding(false));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsSection(string line)
        {
            string t = line.Trim();
            return t.StartsWith("[") && t.EndsWith("]");
        }

        private static int FindSection(string[] lines, string section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (IsSection(lines[i]) && string.Equals(lines[i].Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        private static bool KeyMatch(string line, string key, out string value)
        {
            value = null;
            string t = line.Trim();
            int eq = t.IndexOf('=');
            if (eq <= 0 || t.StartsWith(";") || t.StartsWith("#")) return false;
            if (!string.Equals(t.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return false;
            value = t.Substring(eq + 1).Trim();
            return true;
        }
    }
}

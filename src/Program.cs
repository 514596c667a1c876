using System;
using System.Windows.Forms;

namespace TorvaLio
{
    static class Program
    {
        /// <summary>
        /// 当前界面语言
        /// </summary>
        public static Language myLang;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}

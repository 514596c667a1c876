using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BMSBatteryModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaLio.Tests
{
    /// <summary>
    /// One UI thread for all window tests: forms are created and driven on it.
    /// </summary>
    static class Ui
    {
        static Control marshal;

        static Ui()
        {
            // The thread must not touch this class's statics while this constructor runs.
            var ready = new ManualResetEvent(false);
            Control control = null;
            var thread = new Thread(() =>
            {
                control = new Control();
                var handle = control.Handle;
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = control;
        }

        public static T Run<T>(Func<T> f) => (T)marshal.Invoke(f);

        public static void Run(Action a) => marshal.Invoke(a);

        /// <summary>A path in the temp folder that no file has yet.</summary>
        public static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);

        /// <summary>Starts an action on the UI thread without waiting (for handlers that open a modal dialog).</summary>
        public static IAsyncResult Post(Action a) => marshal.BeginInvoke(a);

        /// <summary>Waits for a posted action and throws what it threw.</summary>
        public static void End(IAsyncResult posted) => marshal.EndInvoke(posted);

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!Run(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for an open form of type T (optionally other than the main window) and returns it.</summary>
        public static T WaitForm<T>(Func<T, bool> match = null) where T : Form
        {
            T found = null;
            WaitFor(() => (found = Application.OpenForms.OfType<T>().Where(f => f.Visible).LastOrDefault(f => match == null || match(f))) != null);
            return found;
        }

        /// <summary>Text of the newest open message box without an answer, then closes every such box.</summary>
        public static string Message()
        {
            var msg = WaitForm<FrmMsgWithoutAck>();
            return Run(() =>
            {
                string text = Get<Label>(msg, "lbl_Msg").Text;
                foreach (var f in Application.OpenForms.OfType<FrmMsgWithoutAck>().ToList())
                {
                    f.Close();
                }
                return text;
            });
        }

        /// <summary>Answers the open OK/Cancel box.</summary>
        public static string Answer(bool ok)
        {
            var ack = WaitForm<FrmMsgWithAck>();
            return Run(() =>
            {
                string text = Get<Label>(ack, "lbl_Msg").Text;
                Get<Button>(ack, ok ? "btn_OK" : "btn_Cancel").PerformClick();
                return text;
            });
        }

        /// <summary>Types a path into the open file dialog and accepts it.</summary>
        public static void AnswerFile(string path)
        {
            var dialog = WaitForm<Form>(f => f.GetType().FullName.Contains("CommonDialog"));
            Run(() =>
            {
                dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            });
        }

        /// <summary>Types the password into the open password box and presses OK, or presses Cancel when null.</summary>
        public static void AnswerPassword(string password)
        {
            var box = WaitForm<FrmPasswordVerify>();
            Run(() =>
            {
                Get<TextBox>(box, "txt_Pwd").Text = password ?? "";
                Get<Button>(box, password == null ? "btn_Cancel" : "btn_OK").PerformClick();
            });
        }

        /// <summary>Raises a control's protected On… event method, as a mouse action would.</summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, All).Invoke(control, new object[] { args });
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>A private field or property of a form, by reflection.</summary>
        public static T Get<T>(object target, string name)
        {
            var field = target.GetType().GetField(name, All);
            return (T)(field != null ? field.GetValue(target) : target.GetType().GetProperty(name, All).GetValue(target));
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, All).SetValue(target, value);
        }
    }

    /// <summary>
    /// The board stand-in on a pseudo-terminal pair, started by stubs/bms-device/run.sh.
    /// </summary>
    sealed class Board : IDisposable
    {
        public static readonly string Root = FindRoot();
        readonly Process process;
        public readonly string Port;

        public Board(string dataFile = "board.dat", string extraLines = null)
        {
            string data = Path.Combine(Root, "stubs", "bms-device", dataFile);
            if (extraLines != null)
            {
                string copy = Path.GetTempFileName();
                File.WriteAllText(copy, File.ReadAllText(data) + "\n" + extraLines + "\n");
                data = copy;
            }
            var psi = new ProcessStartInfo("setsid", "bash " + Path.Combine(Root, "stubs", "bms-device", "run.sh") + " " + data)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["BMS_DIR"] = Path.Combine(Path.GetTempPath(), "bms-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            process = Process.Start(psi);
            Port = process.StandardOutput.ReadLine();
            Assert.True(File.Exists(Port), "no line from run.sh: " + Port);
        }

        public void Dispose()
        {
            Process.Start(new ProcessStartInfo("kill", "-s TERM -- -" + process.Id) { UseShellExecute = false }).WaitForExit();
            process.WaitForExit(5000);
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "TorvaLio.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    /// <summary>
    /// The main window as Program creates it, shown on the UI thread.
    /// </summary>
    sealed class Window : IDisposable
    {
        public readonly FrmMain Form;

        public Window()
        {
            Form = Ui.Run(() =>
            {
                var form = new FrmMain();
                form.Show();
                return form;
            });
        }

        public T Get<T>(string name) => Ui.Run(() => Ui.Get<T>(Form, name));

        public object Value(string name)
        {
            return Ui.Run(() =>
            {
                var values = Ui.Get<Dictionary<string, object>>(Form, "CurrentPLCValue");
                return values.ContainsKey(name) ? values[name] : null;
            });
        }

        public NodeModbusRTU Modbus => Get<NodeModbusRTU>("modbus");

        /// <summary>Types the port, picks the voltage class and presses 建立连接, then waits for polled data.</summary>
        public void Connect(Board board, int power = 0)
        {
            Ui.Run(() =>
            {
                Get<ComboBox>("cmb_Port").Text = board.Port;
                Get<ComboBox>("cmb_Power").SelectedIndex = power;
                Get<Button>("btn_Connect").PerformClick();
            });
            Ui.WaitFor(() => Get<bool>("ConnectState") && Value("电池总电压") != null);
        }

        public string Text(string control) => Ui.Run(() => Get<Control>(control).Text);

        public void Type(string control, string text) => Ui.Run(() => Get<Control>(control).Text = text);

        /// <summary>Clicks a button without waiting, so a dialog it opens can be answered.</summary>
        public IAsyncResult Click(string button) => Ui.Post(() => Get<Button>(button).PerformClick());

        public void Show(string page)
        {
            Ui.Run(() => Get<TabControl>("MainTab").SelectedTab = Get<TabPage>(page));
        }

        public void Dispose()
        {
            Ui.Run(() => Ui.Set(Form, "isRunMode", false));
            Thread.Sleep(300);
            Ui.Run(() =>
            {
                Get<NodeModbusRTU>("modbus").modrtu.DisConn();
                Ui.Set(Form, "IsExit", true);
                Form.Close();
                foreach (var f in Application.OpenForms.OfType<Form>().Where(f => f != Form).ToList())
                {
                    f.Close();
                }
            });
        }
    }
}

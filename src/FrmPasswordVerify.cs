using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BMSBatteryModels;

namespace TorvaLio
{
    /// <summary>
    /// 密码验证：六位数字密码交设备校验，通过才返回 OK；密码错误时提示并留在本框重试，取消才关闭
    /// </summary>
    public class FrmPasswordVerify : Form
    {
        private readonly NodeModbusRTU modbus;
        private Label lbl_Msg;
        private TextBox txt_Pwd;
        private Button btn_OK;
        private Button btn_Cancel;

        public FrmPasswordVerify(NodeModbusRTU modbus)
        {
            this.modbus = modbus;
            bool cn = Program.myLang == Language.Chinese;
            Text = cn ? "密码验证" : "Password";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 140);

            lbl_Msg = new Label { Name = "lbl_Msg", Text = cn ? "请输入六位数字密码：" : "Enter the 6-digit password:", Location = new Point(20, 18), Size = new Size(280, 22) };
            txt_Pwd = new TextBox { Name = "txt_Pwd", PasswordChar = '*', MaxLength = 6, Location = new Point(20, 45), Size = new Size(280, 24) };
            btn_OK = new Button { Name = "btn_OK", Text = cn ? "确定" : "OK", Location = new Point(65, 95), Size = new Size(85, 30) };
            btn_Cancel = new Button { Name = "btn_Cancel", Text = cn ? "取消" : "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(170, 95), Size = new Size(85, 30) };
            btn_OK.Click += btn_OK_Click;
            Controls.AddRange(new Control[] { lbl_Msg, txt_Pwd, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
        }

        /// <summary>
        /// 每位数字转成其数值字节（"102938" → 1,0,2,9,3,8）交设备校验
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            string pwd = txt_Pwd.Text.Trim();
            bool ok = false;
            if (pwd.Length == 6 && pwd.All(c => c >= '0' && c <= '9'))
            {
                byte[] bytes = pwd.Select(c => (byte)(c - '0')).ToArray();
                try
                {
                    ok = modbus.modrtu.VerifyPassword(bytes);
                }
                catch (Exception)
                {
                    ok = false;
                }
            }
            if (!ok)
            {
                bool cn = Program.myLang == Language.Chinese;
                new FrmMsgWithoutAck(cn ? "密码错误" : "Password error", Text).Show();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}

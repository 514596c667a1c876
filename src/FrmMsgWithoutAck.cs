using System.Drawing;
using System.Windows.Forms;

namespace TorvaLio
{
    /// <summary>
    /// 提示框：只需看，不需回答（用 Show() 非模态显示）
    /// </summary>
    public class FrmMsgWithoutAck : Form
    {
        private Label lbl_Msg;
        private Button btn_OK;

        public FrmMsgWithoutAck(string text, string caption)
        {
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(360, 150);

            lbl_Msg = new Label { Name = "lbl_Msg", Text = text, TextAlign = ContentAlignment.MiddleCenter, Location = new Point(15, 15), Size = new Size(330, 75) };
            btn_OK = new Button { Name = "btn_OK", Text = Program.myLang == Language.Chinese ? "确定" : "OK", Location = new Point(137, 105), Size = new Size(85, 30) };
            btn_OK.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { lbl_Msg, btn_OK });
            AcceptButton = btn_OK;
        }
    }
}

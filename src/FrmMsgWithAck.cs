using System.Drawing;
using System.Windows.Forms;

namespace TorvaLio
{
    /// <summary>
    /// 询问对话框：确定 / 取消（ShowDialog 返回 OK 或 Cancel）
    /// </summary>
    public class FrmMsgWithAck : Form
    {
        private Label lbl_Msg;
        private Button btn_OK;
        private Button btn_Cancel;

        public FrmMsgWithAck(string text, string caption)
        {
            bool cn = Program.myLang == Language.Chinese;
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 150);

            lbl_Msg = new Label { Name = "lbl_Msg", Text = text, TextAlign = ContentAlignment.MiddleCenter, Location = new Point(15, 15), Size = new Size(330, 75) };
            btn_OK = new Button { Name = "btn_OK", Text = cn ? "确定" : "OK", DialogResult = DialogResult.OK, Location = new Point(85, 105), Size = new Size(85, 30) };
            btn_Cancel = new Button { Name = "btn_Cancel", Text = cn ? "取消" : "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(190, 105), Size = new Size(85, 30) };
            Controls.AddRange(new Control[] { lbl_Msg, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
        }
    }
}

/*
 * Dialog that edits a description and its translation in two stacked multiline boxes. The
 * constructor fills the boxes from its arguments. Only a click on OK copies their text into the
 * public description and description_translate fields, so a caller reads those fields after
 * ShowDialog returns OK. Cancel, Escape or closing the window leaves both fields empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrivoLor
{
    /// <summary>
    /// 编辑简介和中简
    /// </summary>
    public class frmDescription : Form
    {
        /// <summary>
        /// 确定后的简介
        /// </summary>
        public string description = "";
        /// <summary>
        /// 确定后的中简
        /// </summary>
        public string description_translate = "";

        private TextBox txtDescription = new TextBox();
        private TextBox txtDescriptionTranslate = new TextBox();

        public frmDescription(string description, string description_translate)
        {
            Text = "简介";
            ClientSize = new Size(520, 420);
            StartPosition = FormStartPosition.CenterScreen;
            txtDescription.Text = description;
            txtDescriptionTranslate.Text = description_translate;
            // Places the boxes 180 pixels apart: the first at top 10 and the second at 190, each
            // 170 high, with a 10-pixel gap between them.
            int top = 10;
            foreach (TextBox txt in new[] { txtDescription, txtDescriptionTranslate })
            {
                txt.Multiline = true;
                txt.ScrollBars = ScrollBars.Vertical;
                txt.SetBounds(10, top, 500, 170);
                Controls.Add(txt);
                top += 180;
            }
            Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(340, 385) };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(430, 385) };
            ok.Click += (s, e) =>
            {
                // The fields are public and start empty, so a caller that ignores the dialog
                // result would read empty strings after a cancel.
                this.description = txtDescription.Text;
                this.description_translate = txtDescriptionTranslate.Text;
            };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}

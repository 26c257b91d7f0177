/*
 * Dialog that shows and replaces a course's cloud image, stored as a JPEG file named after the
 * rno. The constructor shows the existing file if there is one. The pick button loads another
 * picture into the box. OK writes whatever the box holds to that path, creating the folder first,
 * and then closes with OK. Every image goes through readImage, so saving back over the file it
 * came from works.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace BrivoLor
{
    /// <summary>
    /// 课程的云图，按rno保存在ApplicationData\BrivoLor\photo\rno.jpg
    /// </summary>
    public class frmPhoto : Form
    {
        private PictureBox picture = new PictureBox();
        private string file;

        public frmPhoto(string rno)
        {
            file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrivoLor", "photo", rno + ".jpg");
            Text = "云图";
            ClientSize = new Size(520, 420);
            StartPosition = FormStartPosition.CenterScreen;
            picture.SetBounds(10, 10, 500, 360);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            picture.BorderStyle = BorderStyle.FixedSingle;
            if (System.IO.File.Exists(file))
            {
                picture.Image = readImage(file);
            }
            Button pick = new Button { Text = "选择图片", Location = new Point(10, 385) };
            Button ok = new Button { Text = "确定", Location = new Point(340, 385) };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(430, 385) };
            pick.Click += (s, e) =>
            {
                OpenFileDialog ofd = new OpenFileDialog { Filter = "图片|*.jpg;*.jpeg;*.png;*.bmp;*.gif" };
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    picture.Image = readImage(ofd.FileName);
                }
            };
            ok.Click += (s, e) =>
            {
                // OK with an empty box only shows a message and keeps the dialog open.
                if (picture.Image == null)
                {
                    MessageBox.Show("请先选择图片");
                    return;
                }
                Guodao.IO.File.CreateFileDirectory(file);
                picture.Image.Save(file, ImageFormat.Jpeg);
                // DialogResult is set here rather than on the button, so the empty-image check
                // above can keep the dialog open.
                DialogResult = DialogResult.OK;
            };
            Controls.AddRange(new Control[] { picture, pick, ok, cancel });
            CancelButton = cancel;
        }

        // 读入内存，不锁住文件，以便再次保存到同一文件
        private static Image readImage(string path)
        {
            return Image.FromStream(new MemoryStream(System.IO.File.ReadAllBytes(path)));
        }
    }
}

/*
 * Describes one entity field for the host form: its name, value, display value, edit and show
 * flags, validation settings, an optional context menu and a small label image. Setting short_name
 * to a non-empty text redraws that image from the new text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Guodao;

using System.Text.RegularExpressions;

namespace CatcherEntity.model
{
    public class CommonField
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 字段值
        /// </summary>
        public object value { get; set; }
        public string showValue { get; set; }
        private string _short_name = "";
        /// <summary>
        /// 显示中文名称
        /// </summary>
        public string short_name
        {
            get { return _short_name; }
            set
            {
                _short_name = value;
                // Null or empty text leaves the previous image in place rather than clearing it.
                if (value != null && value != "")
                {
                    img = createImg(value);
                }
            }
        }
        /// <summary>
        /// 是否允许编辑
        /// </summary>
        public bool allowEdit { get; set;}
        /// <summary>
        /// 是否允许显示
        /// </summary>
        public bool allowShow { get; set;}
        /// <summary>
        /// 双击时隐藏主窗口
        /// </summary>
        public bool HideMainWhenDoubleClick { get; set; }
        /// <summary>
        /// 是否清理非打印字符和空格
        /// </summary>
        public bool anti_invalid_char { get; set; }
        /// <summary>
        /// 数据格式检验
        /// </summary>
        public String data_type { get; set; }
        /// <summary>
        /// 如果检验字段为正则表达式，则保存正则表达式对象
        /// </summary>
        public Regex reg { get; set; }
        /// <summary>
        /// 该字段值是否必填
        /// </summary>
        public bool must_value { get; set; }
        /// <summary>
        /// 该字段值是否必须和frm的格式对应
        /// </summary>
        public bool must_match_format { get; set; }

        /// <summary>
        /// 根据显示名称生成的小图片
        /// </summary>
        public Bitmap img = null;

        /// <summary>
        /// 菜单，需要把菜单项目添加进去才有意义
        /// </summary>
        public ContextMenuStrip cms = null;

        /// <summary>
        /// Leaves name and value null, short_name empty, img null, and allowEdit and allowShow
        /// false, unlike the other constructor, whose flags default to true.
        /// </summary>
        public CommonField()
        {
            HideMainWhenDoubleClick = false;
            anti_invalid_char = true;
            data_type = "string";
            must_value = false;
            must_match_format = false;
                
        }
        /// <summary>
        /// 实例化，这里为了简化参数，做成了选填
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="value">字段值</param>
        /// <param name="short_name">短名称</param>
        /// <param name="allowEdit">是否允许编辑，默认为允许编辑</param>
        /// <param name="allowShow">是否允许显示，默认为允许显示</param>
        public CommonField(string name, object value, string short_name, bool allowEdit=true, bool allowShow=true)
        {
            // short_name goes through its setter here, so an image is drawn during construction
            // whenever it is non-empty.
            this.name = name;
            this.value = value;
            this.short_name = short_name;
            this.allowEdit = allowEdit;
            this.allowShow = allowShow;
            HideMainWhenDoubleClick = false;
            anti_invalid_char = true;
            data_type = "string";
            must_match_format = false;
            must_value = false;
        }

        // 生成一个小图片，具有统一格式
        private Bitmap createImg(String text)
        {
            // The canvas is a fixed 25 by 14 pixels with text drawn from the top-left corner at 9
            // points, so text wider than 25 pixels is cut off at the edge.
            Bitmap img = new Bitmap(25, 14);
            Graphics g = Graphics.FromImage(img);
            Font f = new Font("宋体", 9);
            Brush b = new SolidBrush(Color.Red);
            g.Clear(Color.White);
            g.DrawString(text, f, b, 0, 0);
            // The graphics, font and brush are released here, but the bitmap is returned and stays
            // with the caller.
            g.Dispose();
            f.Dispose();
            b.Dispose();
            return img;
        }
    }
}

/*
 * Clipboard and text helpers. GetRefPage pulls the page address out of HTML clipboard data through
 * getHtmlObject, and AntiInvalidChar flattens whitespace.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Guodao;
using System.Text.RegularExpressions;
using System.IO;

namespace CatcherEntity.common
{
    public class Operate
    {
        /// <summary>
        /// 获取字典html
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetRefPage(IDataObject data)
        {
            String html = getHtmlObject(data);
            // The HTML clipboard format starts with a header of Name:value lines; this captures
            // what follows SourceURL: up to the line break, so SourceURL:abc followed by a line
            // break gives abc, and no such line gives an empty string.
            Regex reg = new Regex(@"sourceURL\:(?<source>[^\r\n]*)[\r\n]",RegexOptions.IgnoreCase);
            if (reg.IsMatch(html))
            {
                return reg.Match(html).Groups["source"].Value.Trim();
            }
            else
            {
                return ""; 
            }
           
        }

        /// <summary>
        /// 取得HTML对象
        /// </summary>
        /// <param name="idata">对应的接口</param>
        /// <returns></returns>
        static string getHtmlObject(IDataObject idata)
        {
            if (idata.GetDataPresent(DataFormats.Html))
            {
                MemoryStream stream = idata.GetData("Html Format") as MemoryStream;
                stream.Position = 0;
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                // The whole stream, header included, is decoded as UTF-8 so the header lines can
                // be matched.
                return System.Text.Encoding.UTF8.GetString(buffer).Trim();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 判断是否含有无效字符，清理无效字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static String AntiInvalidChar(String str)
        {
            Regex reg = new Regex(@"[\r\n\t ]");
            // 全部替换为空格
            return reg.Replace(str, " ");
        }
    }

}

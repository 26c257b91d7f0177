/*
 * Keeps a per-field history of recent input values. GetValue loads a field's list from a text file
 * under the application data folder on first use and caches it in a static dictionary keyed by the
 * lowercased field name. SetValue puts new values at the front of that cached list, and Save
 * writes every cached list back to disk. initLastInput must be called first, since programName
 * names the folder the files live in.
 */
using CatcherEntity.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Guodao.IO;
using Guodao;

namespace CatcherEntity.common
{
    /// <summary>
    /// 上次输入功能的数据保存
    /// </summary>
    public class LastInput
    {
        public static string programName = "";
        
        /// <summary>
        /// 属性，属性值
        /// </summary>
        static Dictionary<string, List<string>> dict = new Dictionary<string,List<string>>();
        
        /// <summary>
        /// 设置保存的基本信息
        /// </summary>
        /// <param name="programName"></param>
        public static void initLastInput(string programName)
        {
            LastInput.programName = programName;
        }

        private static string getFile(string field)
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // For programName demo and field Title this gives demo, then Title.last.txt under the
            // roaming application data folder, with one value per line.
            string file = Path.Combine(path, programName, field + ".last.txt");
            return file;
        }

        /// <summary>
        /// 返回lastinput的值
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static List<String> GetValue(string field)
        {
            String fieldLower = field.ToLower();
            // 优先从dict里读数据
            if (dict.ContainsKey(fieldLower))
            {
                // The cached list itself is returned, so changes a caller makes to it reach later
                // reads and Save.
                return dict[fieldLower];
            }
            // 没有就装载文件里的数据
            var values = getDiskValue(field);
            
            // 存入dict，以便下次使用
            dict.Add(fieldLower, values);
           
            return values;
        }

        /// <summary>
        /// 保存的上次的值
        /// </summary>
        /// <param name="field">表名</param>
        /// <param name="val">插入的值</param>
        public static void SetValue(string field, object val)
        {
            // 对空值特殊处理
            // 属性名为空，无需操作
            if (field == null || field == "")
            {
                return;
            }
            // 如果保存的数据没有，也不覆盖
            if (val == null || val.ToString().Trim() == "")
            {
                return;
            }
            // 如果不存在，则插入到最前面
            var values = GetValue(field);
            // Duplicates are skipped without moving the existing entry, so a repeated value keeps
            // its old position.
            if (!values.Contains(val.ToString()))
            {
                values.Insert(0, val.ToString());
            }
            dict[field.ToLower()] = values;

        }

        /// <summary>
        /// 保存所有修改过的record
        /// </summary>
        public static void Save()
        {
            // 保存修改过的addrecord
            foreach (var item in dict)
            {
                // Keys are lowercased, so files are written under the lowercased field name; every
                // list read so far is written, whether changed or not.
                saveDiskValue(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 去磁盘获取以前保存的值
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private static List<String> getDiskValue(string field)
        {
            string path = getFile(field);

            if (System.IO.File.Exists(path))
            {
                return System.IO.File.ReadAllLines(path).ToList();
            }
            else
            {
                return new List<string>();
            }

        }

        private static void saveDiskValue(string field, List<string> list)
        {
            // 保存到文档
            // 文件保留10个信息
            try
            {
                string path = getFile(field);
                Guodao.IO.File.CreateFileDirectory(path);
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                // Deleting first and then writing only the first ten entries trims the history: a
                // list of twelve keeps its newest ten, which sit at the front. Any IO failure is
                // swallowed.
                System.IO.File.WriteAllLines(path, list.Take(10).ToArray());
            }
            catch
            {

            }

        }

    }
}

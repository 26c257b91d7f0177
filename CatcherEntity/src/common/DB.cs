/*
 * Static database helpers. GetSetting reads a name's host, user and password entries from a JSON
 * file beside the assembly, and getConnection turns one recognized name into a connection.
 * GetCourseByRno keeps that connection in a static field to look up a single course row.
 * GetColumnNameList works on any row's table schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Cara;
using Newtonsoft.Json;
namespace CatcherEntity.common
{
    public class DB
    { 
        
        /// <summary>
        /// 获取数据库行的结构
        /// 这里有一个比较隐藏的bug，因为目前使用的sqlexcute没有结构化获取结果。
        /// 如果select * from tableA，它的colname和即将获取的数据是一致的。
        /// 所以获取到DataRow和获取到列名实际是一个过程。
        /// 为了避免以后破坏兼容性，我重新写了这个功能。
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="tolower"></param>
        /// <returns></returns>
        public static List<string> GetColumnNameList(DataRow dr,bool tolower)
        {
            
            List<string> list = new List<string>();

            // Only the row's table schema is read, never its values, so the list follows column
            // order; with tolower set, a column named Rno yields rno.
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                string columnName = dr.Table.Columns[i].ColumnName;
                list.Add(tolower ? columnName.ToLower() : columnName);
            }

            return list;
        }
        /// <summary>
        /// 按rno读取课程，没有则返回null
        /// </summary>
        /// <param name="rno"></param>
        /// <returns></returns>
        public static DataRow GetCourseByRno(string rno)
        {
            // 和Teacher一样，连接第一次使用时创建，之后共用
            if (courseConn == null)
            {
                // A null result leaves courseConn null, so the next call tries to create the
                // connection again.
                courseConn = getConnection("ixneren-course");
            }
            if (courseConn == null)
            {
                return null;
            }
            return courseConn.GetOne("select * from course where rno=?rno", new object[] { rno });
        }

        static InterfaceConnection courseConn = null;

        /// <summary>
        /// 读取连接设置：CatcherEntity.dll旁边的CatcherEntityDB.json里这个名字的host、user、password
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetSetting(string name)
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(DB).Assembly.Location), "CatcherEntityDB.json");
            // The file must hold an object whose keys are names and whose values are objects of
            // strings; a name missing from it throws from the dictionary indexer rather than
            // returning null.
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(System.IO.File.ReadAllText(file))[name];
        }

        public static InterfaceConnection getConnection(string name)
        {
            InterfaceConnection conn = null;
            // Only the course name is recognized; any other name falls through and returns null.
            switch (name)
            {
                case "ixneren-course":
                    Dictionary<string, string> setting = GetSetting(name);
                    conn = ConnectionFactory.Create("", setting["host"], setting["user"], setting["password"], 8499, "ixneren2014", "mysql", 3600);
                    break;
            }
            return conn;
        }
    }
}

/*
 * Looks up a teacher row by id and wraps it in the model Teacher. The lookup goes through a static
 * connection, created on first use from the teacher entry of the JSON settings.
 */
using System.Linq;
using System.Collections.Generic;
using CatcherEntity.model;
using System.Data;
using Cara;

namespace CatcherEntity.common
{
    /// <summary>
    /// 专门提供teacher的一组静态方法
    /// </summary>
    public class Teacher
    {
        static InterfaceConnection conn = null;
        
        /// <summary>
        /// 从数据库获取teacher对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static model.Teacher GetTeacherById(int id)
        {
            initConnection();
            if (conn != null)
            {
                DataRow dr = conn.GetOne("select * from teacher where id=?id", new object[] { id });
                // A missing row still yields a Teacher object, since the model constructor leaves
                // its fields at their defaults when given null.
                return new model.Teacher(dr);
            }
            return null;
        }

        private static void initConnection()
        {
            if (conn == null)
            {
                Dictionary<string, string> setting = DB.GetSetting("teacher");
                conn = ConnectionFactory.Create("", setting["host"], setting["user"],
                setting["password"], 8499, "ixneren2014", "mysql", 3600);
            }
        }
    }
}

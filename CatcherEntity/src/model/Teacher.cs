/*
 * Holds a teacher record's columns as properties; the DataRow constructor fills only id and name,
 * and every other property keeps its default.
 */
using System;
using System.Data;

namespace CatcherEntity.model
{
    /// <summary>
    /// 教师信息，保存了核心的基本信息
    /// </summary>
    public class Teacher
    {
        /// <summary>
        /// 事实上作为teacher_id的密钥使用，主键
        /// </summary>
        public int id { get; set; }
        public string name { get; set; }
        public string organ { get; set; }
        public string sex { get; set; }
        public string birthday { get; set; }
        public string abs { get; set; }
        public string email { get; set; }
        public string homepage { get; set; }
        public string telephone { get; set; }
        public string homephone { get; set; }
        public string mobilephone { get; set; }
        public string faxphone { get; set; }
        public string address { get; set; }
        public string professional { get; set; }
        public string degree { get; set; }
        public string cb_user { get; set; }
        public DateTime cb_time { get; set; }
        public string edit_user { get; set; }
        public DateTime edit_time { get; set; }
        public string nationality { get; set; }
        public string department { get; set; }
        public string lab { get; set; }
        public string officeaddress { get; set; }
        public string batchno { get; set; }
        public bool photo { get; set; }
        public string uuid { get; set; }
        public int position { get; set; }
        
        public string trans_name { get; set; }
        
        public Teacher()
        {
        }

        public Teacher(DataRow dr)
        {
            // 空的参数，则直接返回
            if (dr == null)
            {
                // A null row gives an object with id 0, null strings and DateTime.MinValue times,
                // which is what a lookup with no matching row produces.
                return;
            }
            // The id is read through its string form, so a column value of 42 becomes 42, while a
            // database null turns into an empty string and makes int.Parse throw.
            this.id = int.Parse(dr["id"].ToString());
            this.name = dr["name"].ToString();

        }
    }
}

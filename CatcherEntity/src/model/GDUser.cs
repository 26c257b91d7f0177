namespace CatcherEntity.model
{
    /// <summary>
    /// gd3登陆之后的用户信息
    /// </summary>
    public class GDUser
    {
        /// <summary>
        /// 登陆后的用户名，是邮箱，ld2的addr字段
        /// </summary>
        public string userId
        {
            get;
            set;
        }

        /// <summary>
        /// 用户表的shortname
        /// </summary>
        public string shortName
        {
            get;
            set;
        }

        /// <summary>
        /// 用户表的boss_name
        /// </summary>
        public string nickname
        {
            get;
            set;
        }

        /// <summary>
        /// 返回值的oid
        /// </summary>
        public string oid
        {
            get;
            set;
        }

        /// <summary>
        /// gd3的身份，0，1分别为学生，老师
        /// </summary>
        public int role
        {
            // Only 0 (student) and 1 (teacher) have a described meaning. Other values pass through
            // unchecked.
            get;
            set;
        }

        /// <summary>
        /// 身份token
        /// </summary>
        public string token
        {
            get;
            set;
        }

        /// <summary>
        /// 用户表的icon
        /// </summary>
        public string icon
        {
            get;
            set;
        }

        /// <summary>
        /// 登陆是否成功
        /// </summary>
        public bool success
        {
            // When this is false, message carries the reason and the other fields may be unset.
            get;
            set;
        }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string message
        {
            get;
            set;
        }

        /// <summary>
        /// 是哪家，学校邮箱，企业邮箱，还是gd3库的邮箱
        /// </summary>
        public string from
        {
            get;
            set;
        }
    }
}

// 替身：Cara 数据库库（没有注册源提供它），只写本项目调用到的成员，交给 MySqlConnector 完成。
// 环境变量 CARA_HOST 设置时代替传进来的主机（CatcherEntityDB.json 里写的）。
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Cara
{
    /// <summary>
    /// 一个数据库连接；参数按 ?name 在语句中出现的顺序绑定
    /// </summary>
    public interface InterfaceConnection
    {
        DataRow GetOne(string sql, object[] values);
        object GetScalar(string sql, object[] values);
        int Update(string sql, object[] values);
    }

    public class ConnectionFactory
    {
        /// <summary>
        /// 创建连接，连不上时返回 null
        /// </summary>
        public static InterfaceConnection Create(string name, string host, string user, string password, int port, string database, string type, int timeout)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = Environment.GetEnvironmentVariable("CARA_HOST") ?? host,
                UserID = user,
                Password = password,
                Port = (uint)port,
                Database = database,
                DefaultCommandTimeout = (uint)timeout,
            };
            var conn = new MySqlConnection(builder.ConnectionString);
            try
            {
                conn.Open();
            }
            catch (Exception)
            {
                return null;
            }
            return new MySqlCaraConnection(conn);
        }
    }

    /// <summary>
    /// 保持同一个打开的连接，LAST_INSERT_ID 才能读到上一次插入
    /// </summary>
    class MySqlCaraConnection : InterfaceConnection
    {
        private readonly MySqlConnection conn;

        public MySqlCaraConnection(MySqlConnection conn)
        {
            this.conn = conn;
        }

        private MySqlCommand command(string sql, object[] values)
        {
            var cmd = new MySqlCommand(sql, conn);
            int i = 0;
            foreach (Match m in Regex.Matches(sql, @"\?(\w+)"))
            {
                cmd.Parameters.AddWithValue("?" + m.Groups[1].Value, values[i++]);
            }
            return cmd;
        }

        public DataRow GetOne(string sql, object[] values)
        {
            var table = new DataTable();
            using (var cmd = command(sql, values))
            {
                new MySqlDataAdapter(cmd).Fill(table);
            }
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public object GetScalar(string sql, object[] values)
        {
            using (var cmd = command(sql, values))
            {
                return cmd.ExecuteScalar();
            }
        }

        public int Update(string sql, object[] values)
        {
            using (var cmd = command(sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }
    }
}

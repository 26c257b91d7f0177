// 替身：教师选择程序 teachercatcher.exe（另一个程序，不在本代码里）。
// 参数为 "<用户> id N" 或 "<用户> name 文本"（用户可以为空），在 teacher 表里按 id 或按姓名找到教师，
// 以其 id 作为退出码，找不到为 0。
using System;
using System.Data;
using CatcherEntity.common;

static class Program
{
    static int Main(string[] args)
    {
        // 用户名为空时 "id"/"name" 是第一个参数
        int kindIndex = (args.Length > 0 && (args[0] == "id" || args[0] == "name")) ? 0 : 1;
        if (args.Length < kindIndex + 2)
        {
            return 0;
        }
        string value = string.Join(" ", args, kindIndex + 1, args.Length - kindIndex - 1);
        var conn = DB.getConnection("ixneren-course");
        if (conn == null)
        {
            return 0;
        }
        DataRow dr = conn.GetOne("select id from teacher where " + (args[kindIndex] == "id" ? "id=?id" : "name=?name"), new object[] { value });
        return dr == null ? 0 : Convert.ToInt32(dr["id"]);
    }
}

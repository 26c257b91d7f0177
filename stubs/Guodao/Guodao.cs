// 替身：Guodao 辅助库（没有注册源提供它），只写本项目调用到的成员。
using System;
using System.Collections.Generic;
using System.Linq;

namespace Guodao
{
    /// <summary>
    /// 通用判断
    /// </summary>
    public class common
    {
        /// <summary>
        /// null、DBNull 或文本为空即为空
        /// </summary>
        public static bool IsEmpty(object value)
        {
            return value == null || value.ToString() == "";
        }

        public static bool IsNotEmpty(object value)
        {
            return !IsEmpty(value);
        }
    }

    /// <summary>
    /// 字符串扩展，调用方已自行 Trim
    /// </summary>
    public static class StringExtension
    {
        public static bool IsEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNotEmpty(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }
    }

    /// <summary>
    /// 序列扩展
    /// </summary>
    public static class EnumerableExtension
    {
        public static IEnumerable<TResult> Map<T, TResult>(this IEnumerable<T> list, Func<T, TResult> func)
        {
            return list.Select(func);
        }

        public static IEnumerable<T> Filter<T>(this IEnumerable<T> list, Func<T, bool> func)
        {
            return list.Where(func);
        }

        public static string Join(this IEnumerable<string> list, string separator)
        {
            return string.Join(separator, list);
        }
    }
}

namespace Guodao.IO
{
    public class File
    {
        /// <summary>
        /// 创建文件所在的目录
        /// </summary>
        public static void CreateFileDirectory(string filePath)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
        }
    }
}

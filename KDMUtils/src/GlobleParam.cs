using System;
using System.Collections.Generic;
using System.IO;

namespace KDMUtils
{
    /// <summary>
    /// 全局参数：程序目录、数据目录和按名称保存的参数值
    /// </summary>
    public static class GlobleParam
    {
        /// <summary>
        /// 程序所在目录，以目录分隔符结尾
        /// </summary>
        public static readonly string APP_PATH = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 数据目录（与DBManager使用的Data目录相同），以目录分隔符结尾
        /// </summary>
        public static readonly string DataPath = Path.Combine(APP_PATH, "Data") + Path.DirectorySeparatorChar;

        static Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>
        /// 保存参数值，同名的值被后来的值替换
        /// </summary>
        public static void AddValue(string name, object value)
        {
            Values[name] = value;
        }

        /// <summary>
        /// 读取参数值，没有时返回null
        /// </summary>
        public static object GetValue(string name)
        {
            object value;
            return Values.TryGetValue(name, out value) ? value : null;
        }
    }
}

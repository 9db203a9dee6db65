using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace KDMDBManager
{
    /// <summary>
    /// 一个SQLite数据库文件的操作，出错时抛出异常，由调用者处理
    /// </summary>
    public class DBOper
    {
        private string connString;

        /// <summary>
        /// 路径中的反斜杠表示目录分隔符；文件不存在时创建
        /// </summary>
        public DBOper(string file)
        {
            string path = file.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            connString = "Data Source=" + path;
            using (SQLiteConnection conn = Open())
            {
            }
        }

        private SQLiteConnection Open()
        {
            SQLiteConnection conn = new SQLiteConnection(connString);
            conn.Open();
            return conn;
        }

        private static SQLiteCommand CreateCommand(SQLiteConnection conn, string sql, SQLiteParameter[] parameters)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }

        /// <summary>
        /// 查询；连接在读取器关闭时关闭
        /// </summary>
        public SQLiteDataReader ExecuteReader(string sql, SQLiteParameter[] parameters = null)
        {
            SQLiteConnection conn = Open();
            try
            {
                return CreateCommand(conn, sql, parameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        public int ExecuteNonQuery(string sql, SQLiteParameter[] parameters = null)
        {
            using (SQLiteConnection conn = Open())
            {
                return CreateCommand(conn, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在一个事务中执行全部语句，任何一条失败则全部回滚
        /// </summary>
        public void ExecuteNonQuery(List<string> sqls)
        {
            using (SQLiteConnection conn = Open())
            using (SQLiteTransaction trans = conn.BeginTransaction())
            {
                foreach (string sql in sqls)
                {
                    SQLiteCommand cmd = CreateCommand(conn, sql, null);
                    cmd.Transaction = trans;
                    cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 执行语句，以DataTable返回结果行（如InsertBook的RecordID）
        /// </summary>
        public object ExecuteScalar(string sql, SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = Open())
            using (SQLiteDataReader reader = CreateCommand(conn, sql, parameters).ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }
    }
}

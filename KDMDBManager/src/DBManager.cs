/*
 * Keeps one shared database handle for each of four SQLite files in the Data folder beside the
 * executable, plus a table of named SQL texts. Callers look up a text with GetSQL, then either
 * fill its {n} slots with string.Format or bind its @names with SQLiteParameter arrays. They pass
 * the result to a Query* or Execute* wrapper for the matching database. Init must run once before
 * GetSQL can find anything. Every wrapper logs the SQL with the error and returns null or false
 * instead of rethrowing. The Get* helpers read one column of the current reader row and substitute
 * a default when the read fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;

using KDMUtils;

namespace KDMDBManager
{
    /// <summary>
    /// Static-only; the private constructor keeps it from being instantiated.
    /// </summary>
    public class DBManager
    {
        /// <summary>
        /// Each path is BaseDirectory plus a fixed Data subpath. These fields must stay above the
        /// DBOper fields, because static initialisers run in textual order and a DBOper created
        /// first would receive a null path.
        /// </summary>
        static string DB_SEARCH = AppDomain.CurrentDomain.BaseDirectory + "\\Data\\SearchEngine";
        static string DB_CLIENT = AppDomain.CurrentDomain.BaseDirectory + "\\Data\\KidsReader";
        static string DB_ELEMENT = AppDomain.CurrentDomain.BaseDirectory + "\\Data\\KDME";
        static string DB_MEMO = AppDomain.CurrentDomain.BaseDirectory + "\\Data\\Memo";

        /// <summary>
        /// One DBOper per database file, created during type initialisation and shared by every
        /// caller of this class.
        /// </summary>
        public static DBOper db_client = new DBOper(DB_CLIENT);
        public static DBOper db_element = new DBOper(DB_ELEMENT);
        public static DBOper db_search = new DBOper(DB_SEARCH);
        public static DBOper db_memo = new DBOper(DB_MEMO);

        static Dictionary<string, string> QueryDict = new Dictionary<string, string>();

        private DBManager()
        {
        }

        /// <summary>
        /// Uses Dictionary.Add, which throws ArgumentException on a repeated key, so a second call
        /// to Init fails at its first entry.
        /// </summary>
        public static void Init()
        {
            QueryDict.Add("QueryConfig", "SELECT param,value FROM System;");
            QueryDict.Add("QuerySceneFile", "SELECT scene_file FROM Scenes WHERE name='{0}';");
            QueryDict.Add("QueryElementInfo", "SELECT pack,type,offset,length,comp_flag FROM Element WHERE eid='{0}';");            
            QueryDict.Add("QuerySaveBookPosition", "");
            // The column order of each SELECT fixes the reader indexes that callers pass to the
            // Get* helpers. Inserting or reordering a column shifts every later index.
            QueryDict.Add("QueryAllUsers", "SELECT name,advar,scene,pwd,role,book_mark,book_time,last_login,role_name,volume,"
                    + "music_margin,TTSSpeecher_zh,music_volume,TTSSpeecher_en,new_user,"
                    + "ui_tts,tts_rate,tts_volume FROM User;");
            // Joins Books (t1) with a table whose name is supplied as {0}, matching t1.sid to
            // t2.book. Each row therefore carries that table's time, shell and dictionary fields
            // next to the book's own columns.
            QueryDict.Add("QueryUserBooks", "SELECT ID,name,thumbnail0,desc,author_link,lib,pages,type,width,height,"
                    + "charpter_idx,hard_cover,backened_image,backened_width,backened_height,"
                    + "bleft,btop,author,create_time,book_ad,key_word,comment_star,"
                    + "button_arrange,button_position,order_link,sid,thumbnail1,media,t2.time1,t2.time2,"
                    + "t2.shell_type,t2.shell_position,t2.default_dict,t1.trial_pages,t1.sn,t1.xps"
                    + " FROM Books t1, {0} t2 WHERE " + " t1.sid=t2.book;");
            // {0} stands for a table name rather than a value, so it is formatted into the text
            // instead of bound as a parameter.
            QueryDict.Add("QueryUserCatalogry", "SELECT libid FROM {0} ORDER BY id;");
            QueryDict.Add("QueryAllScenes", "SELECT name,thumbnail,scene_file,pack FROM Scenes;");
            QueryDict.Add("QueryAllPages", "SELECT contents,page_idx,show_shadow,id,memo FROM Pages WHERE book_id={0} ORDER BY page_idx ASC;");
            QueryDict.Add("QueryAllBooks", "SELECT ID,name,thumbnail0,desc,author_link,lib,pages,type,width,height,"
                                + "charpter_idx,hard_cover,backened_image,backened_width,backened_height,"
                                + "bleft,btop,author,create_time,book_ad,comment_star,"
                                + "button_arrange,button_position,order_link,sid,thumbnail1,media,"
                                + "trial_pages,xps"
                                + " FROM Books;");
            // Has no trailing semicolon, so the QueryBookMarkInBook text can be appended to it.
            // Formatting both with table Marks and book 7 gives SELECT id,name,book_id,page_idx
            // FROM Marks WHERE book_id=7;
            QueryDict.Add("QueryBookMark", "SELECT id,name,book_id,page_idx FROM {0}");
            QueryDict.Add("QueryBookMarkInBook", " WHERE book_id={0};");
            QueryDict.Add("QueryAllCatagory", "SELECT id,name,type,parent_id,desc FROM Library ORDER BY id;");
            
            // Formats into a single string holding two statements: {0} is the Books ID, {1} is a
            // table name, and {2} is the value matched against that table's book column.
            QueryDict.Add("DeleteBook", "DELETE FROM Books WHERE ID='{0}';"
                       + "DELETE FROM {1} WHERE book={2};");
            QueryDict.Add("DeleteElementIB", "DELETE FROM Element WHERE pack='{0}';");
            QueryDict.Add("DeleteSearchIB", "DELETE FROM KeyWords WHERE book_id={0};");
            QueryDict.Add("DeleteScene", "DELETE FROM Scenes WHERE name='{0}';");
            // Uses @name binding, so it must go through an overload that takes a SQLiteParameter
            // array.
            QueryDict.Add("DeleteUser", "DELETE FROM User WHERE name=@name;");
            QueryDict.Add("DeleteBookMark", "");
            QueryDict.Add("DeleteBookTime", "DELETE FROM {0};");
            QueryDict.Add("UpdateScene", "");
            QueryDict.Add("UpdateUser", "UPDATE User SET role=@role,role_name=@role_name,advar=@advar WHERE name=@name;");
            QueryDict.Add("UpdateUserScene", "UPDATE User SET scene='{0}' WHERE name='{1}';");
            QueryDict.Add("UpdateUserState", "UPDATE User SET volume={0}, music_margin='{1}',music_volume={2} WHERE name='{3}';");
            QueryDict.Add("UpdateLogin", "UPDATE User SET last_login='{0}',new_user={1} WHERE name='{2}';");
            QueryDict.Add("UpdateBookShell", "UPDATE {0} SET shell_type={1},shell_position={2} WHERE book={3};");
            QueryDict.Add("UpdateKeyword", "Update KeyWords SET position='{0}' WHERE word='{1}';");
            QueryDict.Add("UpdateMemo", "UPDATE Pages SET memo=@memo WHERE book_id=@book_id AND page_idx=@page;");

            QueryDict.Add("InsertScene", ""); 
            QueryDict.Add("InsertKeyword", "INSERT INTO KeyWords(word,position) VALUES('{0}','{1}');");
            QueryDict.Add("InsertUser", "INSERT INTO User(name,advar,scene,role,role_name,book_mark,book_time,last_login)" +
                    " VALUES(@name,@advar,@scene,@role,@role_name,@book_mark,@book_time,@last_login);");
            // Ends with SELECT last_insert_rowid() AS RecordID, so when its result is read, the
            // new row's rowid comes back in a column named RecordID. The charpter_idx column is
            // bound from a parameter spelled @charper_idx, and callers must use that exact name.
            QueryDict.Add("InsertBook", "INSERT INTO Books(ID,name,thumbnail0,thumbnail1,desc,author_link,lib,pages,type,width,height,"
                    + "charpter_idx,hard_cover,backened_image,backened_width,backened_height,"
                    + "bleft,btop,author,create_time,book_ad,key_word,button_arrange,button_position,order_link,"
                    + "pack,media,default_dict,trial_pages,sn,xps)"
                    + " VALUES(@ID,@name,@thumbnail0,@thumbnail1,@desc,@author_link,@lib,@pages,@type,@width,@height,"
                    + "@charper_idx,@hard_cover,@backened_image,@backened_width,@backened_height,"
                    + "@bleft,@btop,@author,@create_time,@book_ad,@key_word,@button_arrange,@button_position,@order_link,"
                    + "@pack,@media,@default_dict,@trial_pages,@sn,@xps);"
                    +"SELECT last_insert_rowid() AS RecordID;");
            QueryDict.Add("InsertPage", "INSERT INTO Pages(book_id,page_no,page_idx,show_shadow,contents)"
                       + " VALUES(@book_id,@page_no,@page_idx,@show_shadow,@contents)");
            QueryDict.Add("InsertBookMark", "INSERT INTO {0} (name,book_id,page_idx) VALUES('{1}','{2}','{3}');");
            // Slots {1} to {3} are unquoted and must format as valid SQL numbers; slots {4} to {6}
            // are inserted inside quotes.
            QueryDict.Add("InsertBookTime", "INSERT INTO {0}(book,shell_type,shell_position,time1,time2,default_dict) VALUES({1},{2},{3},'{4}','{5}','{6}');");
            QueryDict.Add("InsertElement", "INSERT INTO Element(eid,type,pack,length,offset,comp_flag) VALUES('{0}','{1}','{2}',{3},{4},'{5}');");
            QueryDict.Add("InsertBookShell", "INSERT INTO {0} (book,shell_type,shell_position) VALUES({1},{2},{3});");
        }
        /// <summary>
        /// Returns the stored text, or logs an error and returns null for an unknown name. Passing
        /// that null to string.Format throws ArgumentNullException, so an unknown name surfaces at
        /// the caller's format step.
        /// </summary>
        public static string GetSQL(string name)
        {
            if (QueryDict.ContainsKey(name))
            {
                return QueryDict[name];
            }

            KDMLogger.Instance.Error(string.Format("查询数据库无对应查询语句: {0}", name));

            return null;
        }

        #region 客户端DB的操作


        /// <summary>
        /// Passes null parameters, so the text must already be fully formatted. The returned reader
        /// belongs to the caller, who must dispose it. Callers must test for null before calling
        /// Read, because a thrown error is logged and becomes null.
        /// </summary>
        public static SQLiteDataReader QueryClientDB(string sql)
        {
            try
            {
                return db_client.ExecuteReader(sql, null);
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Same pattern as QueryClientDB, run against the search database.
        /// </summary>
        public static SQLiteDataReader QuerySearchDB(string sql)
        {
            try
            {
                return db_search.ExecuteReader(sql, null);
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Same pattern as QueryClientDB, run against the memo database.
        /// </summary>
        public static SQLiteDataReader QueryMemoDB(string sql)
        {
            try
            {
                return db_memo.ExecuteReader(sql, null);
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
            }

            return null;
        }
        /// <summary>
        /// Same pattern as QueryClientDB, run against the element database; Package.GetElementInfo
        /// reads through this method.
        /// </summary>
        public static SQLiteDataReader QueryElementDB(string sql)
        {
            try
            {
                return db_element.ExecuteReader(sql, null);
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Returns true whenever ExecuteNonQuery returns without throwing. No affected-row count is
        /// returned, so an UPDATE that matches no rows still reports true.
        /// </summary>
        public static bool ExecuteClientDB(string sql)
        {
            try
            {
                db_client.ExecuteNonQuery(sql, null);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Logs and returns null when the call throws. Because the result is cast with as, a result
        /// of any type other than DataTable also gives null.
        /// </summary>
        public static DataTable ExecuteScalarClientDB(string sql, SQLiteParameter[] parameter)
        {
            try
            {
                return db_client.ExecuteScalar(sql, parameter) as DataTable;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
            }

            return null;
        }
        /// <summary>
        /// Hands the whole list to DBOper in one call, so a single true or false reports on the
        /// list as a whole.
        /// </summary>
        public static bool ExecuteClientDB(List<string> sql)
        {
            try
            {
                db_client.ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }
        public static bool ExecuteClientDB(string sql, SQLiteParameter[] parameter)
        {
            try
            {
                db_client.ExecuteNonQuery(sql, parameter);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }


        /// <summary>
        /// Same pattern as ExecuteClientDB(string), run against the search database.
        /// </summary>
        public static bool ExecuteSearchDB(string sql)
        {
            try
            {
                db_search.ExecuteNonQuery(sql, null);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Same pattern as ExecuteClientDB(string), run against the memo database.
        /// </summary>
        public static bool ExecuteMemoDB(string sql)
        {
            try
            {
                db_memo.ExecuteNonQuery(sql, null);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// List form for the search database; success or failure covers the whole list.
        /// </summary>
        public static bool ExecuteSearchDB(List<string> sql)
        {
            try
            {
                db_search.ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Same pattern as ExecuteClientDB(string), run against the element database.
        /// </summary>
        public static bool ExecuteElementDB(string sql)
        {
            try
            {
                db_element.ExecuteNonQuery(sql, null);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// List form for the element database; success or failure covers the whole list.
        /// </summary>
        public static bool ExecuteElementDB(List<string> sql)
        {
            try
            {
                db_element.ExecuteNonQuery(sql);
                return true;
            }
            catch (Exception ex)
            {
                KDMLogger.Instance.Error(string.Format("查询出错，{0}:{1}", sql, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Returns 0 and logs at Debug level when GetInt32 throws, such as on a NULL column. A
        /// stored 0 and a failed read therefore look the same to the caller.
        /// </summary>
        public static int GetInt(SQLiteDataReader reader, int idx)
        {
            try
            {
                return reader.GetInt32(idx);
            }
            catch (Exception)
            {
                KDMLogger.Instance.Debug(string.Format("GetInt转换数据类型出错：索引号 {0}", idx));
            }

            return 0;
        }

        /// <summary>
        /// Falls back to DateTime.Now, so a NULL or unparseable value reads as the time of the call
        /// rather than a fixed default.
        /// </summary>
        public static DateTime GetDateTime(SQLiteDataReader reader, int idx)
        {
            try
            {
                return reader.GetDateTime(idx);
            }
            catch (Exception)
            {
                KDMLogger.Instance.Debug(string.Format("GetDateTime转换数据类型出错：索引号 {0}", idx));
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Returns 0 when the read throws, logging the column index at Debug level.
        /// </summary>
        public static double GetDouble(SQLiteDataReader reader, int idx)
        {
            try
            {
                return reader.GetDouble(idx);
            }
            catch (Exception)
            {
                KDMLogger.Instance.Debug(string.Format("GetDouble转换数据类型出错：索引号 {0}", idx));
            }

            return 0;
        }
        /// <summary>
        /// Returns 0 when the read throws, logging the column index at Debug level.
        /// </summary>
        public static float GetFloat(SQLiteDataReader reader, int idx)
        {
            try
            {
                return reader.GetFloat(idx);
            }
            catch (Exception)
            {
                KDMLogger.Instance.Debug(string.Format("GetFloat转换数据类型出错：索引号 {0}", idx));
            }

            return 0;
        }
        /// <summary>
        /// Reads the column as an integer. Any value above 0 is true, while 0 and negatives are
        /// false: 2 gives true and -1 gives false. A failed read also gives false.
        /// </summary>
        public static bool GetBoolean(SQLiteDataReader reader, int idx)
        {
            try
            {
                int val = reader.GetInt32(idx);
                if (val > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                KDMLogger.Instance.Debug(string.Format("GetBoolean转换数据类型出错：索引号 {0}", idx));
            }

            return false;
        }
        
        /// <summary>
        /// Returns string.Empty when the read throws, so NULL text columns come back as empty
        /// strings rather than null.
        /// </summary>
        public static string GetString(SQLiteDataReader reader, int idx)
        {
            try
            {
                return reader.GetString(idx);
            }
            catch (Exception)
            {
                KDMLogger.Instance.Debug(string.Format("GetString转换数据类型出错：索引号 {0}", idx));
            }

            return string.Empty;
        }
        /// <summary>
        /// 获取blob类型
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static byte[] GetBytes(SQLiteDataReader reader, int idx)
        {
            // Reads the blob in 2048-byte chunks until a call returns 0 bytes. A 5000-byte blob
            // takes reads of 2048, 2048 and 904, then a final 0. Unlike the other Get* helpers,
            // errors here are not caught and reach the caller.
            byte[] buffer = new byte[2048];
            long bytesRead;
            long fieldOffset = 0;

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // Read the bytes into buffer and retain the number of bytes returned.
                while ((bytesRead = reader.GetBytes(idx, fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, (int)bytesRead);
                    
                    // Advancing by the count actually read keeps the chunks contiguous. Without
                    // it, every call would reread the first bytes and the loop would not end.
                    fieldOffset += bytesRead;
                }

                // ToArray copies the collected bytes, so the array stays valid after the using
                // block disposes the stream.
                return stream.ToArray();
            }
        }
        #endregion
    }
}

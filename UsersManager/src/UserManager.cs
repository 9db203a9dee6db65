/*
 * Keeps a static, name-sorted cache of users loaded from the client database, plus the logged-in
 * user. Lookups and RemoveBook read only the cache, so a load through GetUserList(true) or Login
 * must come first. Loading also passes speech settings from the user rows into global settings.
 * Add, modify and remove write the database straight away and leave reloading the cache to the
 * caller.
 */
namespace UsersManager
{
    using KDMDBManager;
    using KDMUtils;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public class UserManager
    {
        /// <summary>
        /// Null until the first Init; FindUser and RemoveBook dereference it.
        /// </summary>
        private static List<UserInfo> UserLists;

        /// <summary>
        /// The private constructor leaves only the static members in use.
        /// </summary>
        private UserManager()
        {
        }

        /// <summary>
        /// Inserts the user and creates its book_mark and book_time tables; if the tables can't be
        /// made, the row is removed again.
        /// </summary>
        public static bool AddUser(UserInfo user)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@name", user.uname), new SQLiteParameter("@advar", user.advar), new SQLiteParameter("@scene", user.scene), new SQLiteParameter("@role", user.role), new SQLiteParameter("@role_name", user.role_name), new SQLiteParameter("@book_mark", user.book_mark), new SQLiteParameter("@book_time", user.book_time), new SQLiteParameter("@last_login", user.last_login) };
            // If the row can't be inserted, no tables are touched.
            if (!DBManager.ExecuteClientDB(DBManager.GetSQL("InsertUser"), parameters))
            {
                return false;
            }
            // DROP IF EXISTS removes tables left with the same names before the new ones are
            // created, all in one batch.
            List<string> sqls = new List<string> {
                "DROP TABLE IF EXISTS " + QuoteName(user.book_mark),
                "DROP TABLE IF EXISTS " + QuoteName(user.book_time),
                "CREATE TABLE " + QuoteName(user.book_mark) + "(id INTEGER PRIMARY KEY,name,book_id INTEGER,page_idx INTEGER);",
                "CREATE TABLE " + QuoteName(user.book_time) + "(book INTEGER PRIMARY KEY,time1 TEXT, time2 TEXT,shell_type INTEGER DEFAULT 0, shell_position INTEGER DEFAULT -1,default_dict INTEGER DEFAULT 0);"
            };
            if (DBManager.ExecuteClientDB(sqls))
            {
                return true;
            }
            DBManager.ExecuteClientDB(DBManager.GetSQL("DeleteUser"), new SQLiteParameter[] { new SQLiteParameter("@name", user.uname) });
            return false;
        }

        public static UserInfo FindUser(string uname)
        {
            // Matches names exactly with ==; returns null when none matches.
            return UserLists.Find(ui => ui.uname == uname);
        }

        public static List<UserInfo> GetUserList(bool bNeedReload)
        {
            // With false the cached list is returned as is, which is null before any load.
            if (bNeedReload)
            {
                Init();
            }
            return UserLists;
        }

        private static void Init()
        {
            // The same list instance is reused, so references already handed out see the new
            // contents.
            if (UserLists == null)
            {
                UserLists = new List<UserInfo>();
            }
            UserLists.Clear();
            using (SQLiteDataReader reader = DBManager.QueryClientDB(DBManager.GetSQL("QueryAllUsers")))
            {
                // A null reader gives an empty list.
                while ((reader != null) && reader.Read())
                {
                    // Indices follow the column order of QueryAllUsers; columns 11, 13 and 15 to
                    // 17 feed global settings instead of UserInfo.
                    UserInfo item = new UserInfo {
                        uname = DBManager.GetString(reader, 0),
                        advar = DBManager.GetString(reader, 1),
                        scene = DBManager.GetString(reader, 2),
                        pwd = DBManager.GetString(reader, 3),
                        role = DBManager.GetString(reader, 4),
                        book_mark = DBManager.GetString(reader, 5),
                        book_time = DBManager.GetString(reader, 6),
                        last_login = DBManager.GetDateTime(reader, 7),
                        role_name = DBManager.GetString(reader, 8),
                        volume = DBManager.GetInt(reader, 9),
                        music_margin = DBManager.GetString(reader, 10),
                        music_volume = DBManager.GetFloat(reader, 12),
                        new_user = DBManager.GetInt(reader, 14)
                    };
                    // Before a login every row hands on its settings and the last one stays;
                    // afterwards only the logged-in user's row does.
                    if ((CurrentUser == null) || (CurrentUser.uname == item.uname))
                    {
                        GlobleParam.AddValue("TTSSpeecher_zh", DBManager.GetString(reader, 11));
                        GlobleParam.AddValue("TTSSpeecher_en", DBManager.GetString(reader, 13));
                        GlobleParam.AddValue("UserTTSUI", DBManager.GetInt(reader, 15));
                        // Column 17 goes first and column 16 second, matching the tts_volume and
                        // tts_rate values set below.
                        MessageListener.Instance.SetTTSProperty(DBManager.GetInt(reader, 17), DBManager.GetInt(reader, 16));
                        GlobleParam.AddValue("tts_rate", DBManager.GetInt(reader, 16));
                        GlobleParam.AddValue("tts_volume", DBManager.GetInt(reader, 17));
                    }
                    if (string.IsNullOrEmpty(item.role_name))
                    {
                        // An empty display name falls back to the account name, e.g. tom shows as
                        // tom.
                        item.role_name = item.uname;
                    }
                    UserLists.Add(item);
                }
            }
            UserLists.Sort(new UserInfoComparer());
        }

        public static bool IsValidateUser(UserInfo user, string pwd)
        {
            // A null user fails; otherwise the password is checked against the stored hash.
            return (user != null) && KDMUtil.VerifyMd5Hash(pwd, user.pwd);
        }

        public static bool Login(string uname, string pwd)
        {
            UserInfo user = FindUser(uname);
            if (IsValidateUser(user, pwd))
            {
                CurrentUser = user;
                // The login time, 0 and the name are formatted into the UpdateLogin statement.
                string sql = string.Format(DBManager.GetSQL("UpdateLogin"), DateTime.Now, 0, user.uname);
                DBManager.ExecuteClientDB(sql);
                // Reloading hands on this user's speech settings.
                Init();
                // Init replaced every UserInfo object, so the current user is looked up again to
                // point into the new list.
                CurrentUser = FindUser(uname);
                return true;
            }
            return false;
        }

        public static bool ModifyUser(UserInfo user)
        {
            // Only name, role, role_name and advar are passed; the name selects the row.
            SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@name", user.uname), new SQLiteParameter("@role", user.role), new SQLiteParameter("@role_name", user.role_name), new SQLiteParameter("@advar", user.advar) };
            return DBManager.ExecuteClientDB(DBManager.GetSQL("UpdateUser"), parameters);
        }

        /// <summary>
        /// Deletes the user's row, then drops its book_mark and book_time tables.
        /// </summary>
        public static bool RemoveUser(UserInfo user)
        {
            // The && stops after a failed row delete, so the tables are dropped only once the row
            // is gone.
            return DBManager.ExecuteClientDB(DBManager.GetSQL("DeleteUser"), new SQLiteParameter[] { new SQLiteParameter("@name", user.uname) })
                && DBManager.ExecuteClientDB(new List<string> { "DROP TABLE " + QuoteName(user.book_mark), "DROP TABLE " + QuoteName(user.book_time) });
        }

        public static void RemoveBook(int book_id)
        {
            List<string> sqls = new List<string>();
            // Adds one delete per user table for the book, all run as one batch.
            foreach (UserInfo info in UserLists)
            {
                sqls.Add(string.Format("DELETE FROM {0} WHERE book_id={1};", QuoteName(info.book_mark), book_id));
                sqls.Add(string.Format("DELETE FROM {0} WHERE book={1};", QuoteName(info.book_time), book_id));
            }
            DBManager.ExecuteClientDB(sqls);
        }

        /// <summary>
        /// Quotes a table name in double quotes, doubling inner quotes; null gives "".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Null until a successful Login; Init uses it to choose whose speech settings apply.
        /// </summary>
        public static UserInfo CurrentUser { get; set; }
    }
}

/*
 * Builds a fresh set of databases once for the "Data" collection. It deletes the database files,
 * calls DBManager.Init, and loads the shipped schema scripts. It then seeds users with their
 * per-user bookmark and book-time tables, libraries and books, the dictionary list, and an English
 * dictionary whose details are stored in the LZMA layout that Lzma produces. The other test
 * classes depend on these exact rows and names.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using KDMDBManager;
using KDMUtils;
using SharpCompress.Compressors.LZMA;
using Xunit;

namespace KDMTests
{
    /// <summary>
    /// Makes the databases from the shipped schemas, through the parts' own DBManager and DBOper,
    /// fills in a few rows, and calls DBManager.Init() once.
    /// </summary>
    public class DataFixture
    {
        public DataFixture()
        {
            // The files are deleted before Init so that every run starts from databases built only
            // by the statements below.
            foreach (string name in new[] { "KidsReader", "KDME", "SearchEngine", "Memo", "Dictionary", "en" })
            {
                File.Delete(GlobleParam.DataPath + name);
            }
            DBManager.Init();

            // Each user's book_mark and book_time value names a table created here. Bob holds
            // books 10 and 20 and alice holds 20, which U4 later removes. Library 2 sits under 1,
            // and book 13 points at a library (99) that does not exist. Bob's hash is stored as
            // GetMd5Hash returns it, while alice's is lowercased.
            Run(DBManager.ExecuteClientDB, "KidsReader.sql",
                "INSERT INTO User(name,pwd,role,role_name,book_mark,book_time,tts_rate,tts_volume) VALUES('bob','" + KDMUtil.GetMd5Hash("pw1") + "','读者','','BMbob','BTbob',1,50);",
                "INSERT INTO User(name,pwd,role,role_name,book_mark,book_time,tts_rate,tts_volume) VALUES('alice','" + KDMUtil.GetMd5Hash("secret").ToLower() + "','管理员','Alice A','BMalice','BTalice',7,66);",
                "INSERT INTO Library(id,name,type,parent_id) VALUES(1,'Stories','lib',-1),(2,'Fairy','lib',1),(3,'Science','lib',-1);",
                "INSERT INTO Books(sid,name,lib) VALUES(10,'Cinderella',2),(11,'Snow White',2),(12,'Stars',3),(13,'Lost',99);",
                "CREATE TABLE BMbob(id INTEGER PRIMARY KEY,name,book_id INTEGER,page_idx INTEGER);",
                "CREATE TABLE BMalice(id INTEGER PRIMARY KEY,name,book_id INTEGER,page_idx INTEGER);",
                "CREATE TABLE BTbob(book INTEGER PRIMARY KEY,time1 TEXT, time2 TEXT,shell_type INTEGER DEFAULT 0, shell_position INTEGER DEFAULT -1,default_dict INTEGER DEFAULT 0);",
                "CREATE TABLE BTalice(book INTEGER PRIMARY KEY,time1 TEXT, time2 TEXT,shell_type INTEGER DEFAULT 0, shell_position INTEGER DEFAULT -1,default_dict INTEGER DEFAULT 0);",
                "INSERT INTO BTbob(book,time1,time2,shell_type) VALUES(10,'08:00','20:30',2),(20,'','',0);",
                "INSERT INTO BMbob(name,book_id,page_idx) VALUES('a',10,1),('b',20,2);",
                "INSERT INTO BTalice(book) VALUES(20);",
                "INSERT INTO BMalice(name,book_id,page_idx) VALUES('c',20,3);");
            // Only the schema is loaded here; the tests add element rows themselves.
            Run(DBManager.ExecuteElementDB, "KDME.sql");

            // The dictionary databases are written through DBOper directly, not through DBManager.
            DBOper dict = new DBOper(GlobleParam.DataPath + "Dictionary");
            dict.ExecuteNonQuery(File.ReadAllText(GlobleParam.DataPath + "Dictionary.sql"));
            // lang_type 0 and 1 are read back as en and zh in D1. "dog" appears in both Dict and
            // FullDict, so D2 can tell which one a lookup used.
            dict.ExecuteNonQuery("INSERT INTO Dictionary(id,dict_name,lang_type,back_end_left,back_end_top) VALUES('en','English',0,5,7),('zh','Chinese',1,0,0);"
                + "INSERT INTO IrregularWord(IrrWord,OrigWord) VALUES('went','go'),('mice','mouse');"
                + "INSERT INTO FullDict(Lang,Detail) VALUES('zebra','a striped horse'),('dog','full dog');");

            DBOper en = new DBOper(GlobleParam.DataPath + "en");
            en.ExecuteNonQuery(File.ReadAllText(GlobleParam.DataPath + "Dict.sql"));
            foreach (string word in new[] { "dog", "box", "city", "wolf", "run", "carry", "hop", "hope", "go", "cat" })
            {
                // Each detail is the word followed by a fixed suffix and compressed with Lzma. The
                // tests rebuild the expected text the same way.
                en.ExecuteNonQuery("INSERT INTO Dict(Lang,Detail) VALUES(@word,@detail);", new[]
                {
                    new SQLiteParameter("@word", word),
                    new SQLiteParameter("@detail", Lzma(word + " 释义"))
                });
            }
            // Only "mouse" is compressed with an end marker, so lookups must read both forms of
            // the stream.
            en.ExecuteNonQuery("INSERT INTO Dict(Lang,Detail) VALUES('mouse',@detail);", new[] { new SQLiteParameter("@detail", Lzma("mouse 释义", true)) });
        }

        /// <summary>
        /// The schema script goes first and the rows follow, all passed as one list to the given
        /// Execute overload, which must report success.
        /// </summary>
        private static void Run(System.Func<List<string>, bool> execute, string schema, params string[] rows)
        {
            List<string> sqls = new List<string> { File.ReadAllText(GlobleParam.DataPath + schema) };
            sqls.AddRange(rows);
            Assert.True(execute(sqls));
        }

        /// <summary>LZMA data as the dictionaries store it: properties, 8-byte length, stream (with an end marker if asked).</summary>
        public static byte[] Lzma(string text, bool endMarker = false)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            MemoryStream body = new MemoryStream();
            // The second argument false selects plain LZMA rather than LZMA2.
            LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(endMarker), false, body);
            encoder.Write(data, 0, data.Length);
            // Closing the encoder writes its last bytes, which must happen before body is copied.
            encoder.Close();

            MemoryStream result = new MemoryStream();
            result.Write(encoder.Properties, 0, encoder.Properties.Length);
            // The uncompressed length is written as eight bytes in the machine's byte order,
            // between the properties and the stream.
            result.Write(System.BitConverter.GetBytes((long)data.Length), 0, 8);
            byte[] compressed = body.ToArray();
            result.Write(compressed, 0, compressed.Length);
            return result.ToArray();
        }
    }

    /// <summary>
    /// This binds the name "Data" to DataFixture, so every class marked [Collection("Data")] shares
    /// one instance.
    /// </summary>
    [CollectionDefinition("Data")]
    public class DataCollection : ICollectionFixture<DataFixture>
    {
    }
}

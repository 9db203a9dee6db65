/*
 * Checks DBManager's static API against the databases the shared Data fixture builds. The tests
 * cover looking up named statements, running statements and queries on the search, memo, element
 * and client databases, what failures return, scalar calls that return a DataTable, and the typed
 * read helpers with their fallbacks for NULL or unparsable values. Query helpers hand back open
 * readers, so each test disposes them with using. Tables the tests create are also cleared by
 * them, so their contents do not depend on which test ran before.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using KDMDBManager;
using Xunit;

namespace KDMTests
{
    /// <summary>
    /// Joining the "Data" collection makes xUnit build DataFixture once before these tests and
    /// share its databases with the other classes in the collection, and it keeps these classes
    /// from running in parallel with each other.
    /// </summary>
    [Collection("Data")]
    public class DBManagerTests
    {
        [Fact]
        public void B1_NamedStatementsAndUnknownNameLogged()
        {
            // Only the start of the statement text is checked, so the column list after it may
            // grow without breaking the test.
            Assert.StartsWith("SELECT name,advar,scene,pwd", DBManager.GetSQL("QueryAllUsers"));

            Assert.Null(DBManager.GetSQL("NoSuchStatement"));
            // A failed lookup is expected to write an error line to the logger's file. The whole
            // file is read, so the text can match anywhere in it.
            Assert.Contains("[ERROR] 查询数据库无对应查询语句: NoSuchStatement", File.ReadAllText(KDMUtils.KDMLogger.Instance.LogFile));
        }

        [Fact]
        public void B2_EveryDatabaseTakesStatementsAndQueries()
        {
            // The list form takes several statements. The DELETE empties KeyWords even if an
            // earlier run left the table in place.
            Assert.True(DBManager.ExecuteSearchDB(new List<string> { "CREATE TABLE IF NOT EXISTS KeyWords(word,position,book_id);", "DELETE FROM KeyWords;" }));
            Assert.True(DBManager.ExecuteSearchDB(string.Format(DBManager.GetSQL("InsertKeyword"), "sun", "1,2")));
            Assert.True(DBManager.ExecuteMemoDB("CREATE TABLE IF NOT EXISTS Pages(book_id,page_idx,memo);"));
            // InsertElement takes six values. QueryElementInfo returns the third one ("p.pak") as
            // column 0 and the fifth one (20) as column 2.
            Assert.True(DBManager.ExecuteElementDB(string.Format(DBManager.GetSQL("InsertElement"), "e1", "img", "p.pak", 10, 20, 0)));

            using (SQLiteDataReader reader = DBManager.QuerySearchDB("SELECT position FROM KeyWords WHERE word='sun';"))
            {
                Assert.True(reader.Read());
                Assert.Equal("1,2", reader.GetString(0));
            }
            using (SQLiteDataReader reader = DBManager.QueryMemoDB("SELECT COUNT(*) FROM Pages;"))
            {
                Assert.True(reader.Read());
            }
            using (SQLiteDataReader reader = DBManager.QueryElementDB(string.Format(DBManager.GetSQL("QueryElementInfo"), "e1")))
            {
                Assert.True(reader.Read());
                Assert.Equal("p.pak", reader.GetString(0));
                Assert.Equal(20, reader.GetInt32(2));
            }
            // The statement from DeleteElementIB, formatted with the pak path, removes the element
            // added above. A one-item list goes through the list overload.
            Assert.True(DBManager.ExecuteElementDB(new List<string> { string.Format(DBManager.GetSQL("DeleteElementIB"), "p.pak") }));
        }

        [Fact]
        public void B2_FailuresGiveFalseOrNullAndListFormRollsBack()
        {
            // Errors come back as false from Execute calls and as null from Query and scalar
            // calls, not as exceptions. The parameter overload behaves the same way.
            Assert.False(DBManager.ExecuteClientDB("UPDATE NoTable SET a=1;"));
            Assert.False(DBManager.ExecuteClientDB("INSERT INTO NoTable VALUES(@a);", new[] { new SQLiteParameter("@a", 1) }));
            Assert.False(DBManager.ExecuteMemoDB("bad sql"));
            Assert.Null(DBManager.QueryClientDB("SELECT * FROM NoTable;"));
            Assert.Null(DBManager.QuerySearchDB("SELECT * FROM NoTable;"));
            Assert.Null(DBManager.ExecuteScalarClientDB("SELECT * FROM NoTable;", null));

            Assert.False(DBManager.ExecuteClientDB(new List<string>
            {
                "INSERT INTO Library(id,name,parent_id) VALUES(50,'Rolled back',-1);",
                "INSERT INTO NoTable VALUES(1);"
            }));
            using (SQLiteDataReader reader = DBManager.QueryClientDB("SELECT COUNT(*) FROM Library WHERE id=50;"))
            {
                Assert.True(reader.Read());
                Assert.Equal(0, reader.GetInt32(0));
            }
        }

        [Fact]
        public void B2_ExecuteScalarReturnsTheResultRows()
        {
            DataTable table = DBManager.ExecuteScalarClientDB("INSERT INTO Library(name,parent_id) VALUES(@name,-2);SELECT last_insert_rowid() AS RecordID;",
                new[] { new SQLiteParameter("@name", "Scalar") });

            // The value is converted through Convert, so the test does not depend on the boxed
            // type the table holds.
            long id = Convert.ToInt64(table.Rows[0]["RecordID"]);
            using (SQLiteDataReader reader = DBManager.QueryClientDB("SELECT name FROM Library WHERE id=" + id))
            {
                Assert.True(reader.Read());
                Assert.Equal("Scalar", reader.GetString(0));
            }
            DBManager.ExecuteClientDB("DELETE FROM Library WHERE parent_id=-2;");
        }

        [Fact]
        public void B3_TypedReadsAndFallbacks()
        {
            byte[] blob = new byte[5000];
            // The fixed seed 1 gives the same 5000 bytes on every run.
            new Random(1).NextBytes(blob);
            DBManager.ExecuteSearchDB("CREATE TABLE IF NOT EXISTS Typed(i,s,f,b,d,x);DELETE FROM Typed;");
            // The first row has a value in every column. The second has NULLs, a 0 flag and a date
            // that cannot be parsed, which exercises the fallbacks.
            DBManager.db_search.ExecuteNonQuery("INSERT INTO Typed VALUES(3,'text',2.5,1,'2024-05-06 07:08:09',@x),(NULL,NULL,NULL,0,'not a date',NULL);",
                new[] { new SQLiteParameter("@x", blob) });

            // Sorting by b DESC puts the fully typed row (b=1) first.
            using (SQLiteDataReader reader = DBManager.QuerySearchDB("SELECT i,s,f,b,d,x FROM Typed ORDER BY b DESC;"))
            {
                Assert.True(reader.Read());
                Assert.Equal(3, DBManager.GetInt(reader, 0));
                Assert.Equal("text", DBManager.GetString(reader, 1));
                Assert.Equal(2.5f, DBManager.GetFloat(reader, 2));
                Assert.Equal(2.5, DBManager.GetDouble(reader, 2));
                Assert.True(DBManager.GetBoolean(reader, 3));
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), DBManager.GetDateTime(reader, 4));
                Assert.Equal(blob, DBManager.GetBytes(reader, 5));

                Assert.True(reader.Read());
                // In the second row, NULL reads as 0, an empty string or false instead of
                // throwing.
                Assert.Equal(0, DBManager.GetInt(reader, 0));
                Assert.Equal(string.Empty, DBManager.GetString(reader, 1));
                Assert.Equal(0f, DBManager.GetFloat(reader, 2));
                Assert.Equal(0.0, DBManager.GetDouble(reader, 2));
                Assert.False(DBManager.GetBoolean(reader, 0));
                Assert.False(DBManager.GetBoolean(reader, 3));
                // The unparsable date falls back to the current time, so the test only checks that
                // the result is within one minute of now.
                Assert.True((DateTime.Now - DBManager.GetDateTime(reader, 4)).TotalMinutes < 1);
            }
        }
    }
}

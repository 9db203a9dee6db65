/*
 * Tests the static UserManager and the CatalogViewModel tree against the client database seeded by
 * DataFixture. The tests cover the sorted user list and its defaults, login and its writes to the
 * User row and the TTS settings, adding and removing users with their BM and BT tables, removing a
 * book from every user, and checking boxes in the library tree. The user list and CurrentUser are
 * shared static state, so most tests reload the list with GetUserList(true) first instead of
 * relying on test order.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using KDMDBManager;
using KDMUtils;
using UsersManager;
using Xunit;

namespace KDMTests
{
    [Collection("Data")]
    public class UserManagerTests
    {
        /// <summary>
        /// Reads the first column of every row as a string, so tests can compare whole result sets
        /// as lists.
        /// </summary>
        private static List<string> Column(string sql)
        {
            List<string> values = new List<string>();
            using (SQLiteDataReader reader = DBManager.QueryClientDB(sql))
            {
                while (reader.Read())
                {
                    values.Add(reader.GetValue(0).ToString());
                }
            }
            return values;
        }

        [Fact]
        public void U1_UserListSortedWithDefaultsAndTTSHandedOn()
        {
            UserManager.CurrentUser = null;
            List<UserInfo> users = UserManager.GetUserList(true);

            List<string> names = users.ConvertAll(u => u.uname);
            List<string> sorted = new List<string>(names);
            sorted.Sort();
            // Comparing against a sorted copy shows the list comes back ordered by name.
            Assert.Equal(sorted, names);
            Assert.True(names.IndexOf("alice") < names.IndexOf("bob"));

            UserInfo bob = UserManager.FindUser("bob");
            // An empty role_name falls back to the user's name.
            Assert.Equal("bob", bob.role_name);
            Assert.Equal("BTbob", bob.book_time);
            Assert.Equal("Alice A", UserManager.FindUser("alice").role_name);
            Assert.Null(UserManager.FindUser("nobody"));

            // the last row read (alice) leaves its TTS values
            Assert.Equal(7, GlobleParam.GetValue("tts_rate"));
            Assert.Equal(66, GlobleParam.GetValue("tts_volume"));
            Assert.Equal(7, MessageListener.Instance.TTSRate);
            Assert.Equal(66, MessageListener.Instance.TTSVolume);
        }

        [Fact]
        public void U2_LoginChecksPasswordAndStampsLastLogin()
        {
            UserManager.GetUserList(true);
            // This resets alice's row so the writes made by the successful login below can be
            // seen.
            DBManager.ExecuteClientDB("UPDATE User SET last_login=NULL,new_user=1 WHERE name='alice';");

            Assert.False(UserManager.Login("alice", "wrong"));
            Assert.False(UserManager.Login("nobody", "secret"));
            Assert.False(UserManager.IsValidateUser(null, "secret"));
            // The failed attempts must not set last_login.
            Assert.Equal(new[] { "" }, Column("SELECT ifnull(last_login,'') FROM User WHERE name='alice';"));

            Assert.True(UserManager.Login("alice", "secret"));
            Assert.Equal("alice", UserManager.CurrentUser.uname);
            Assert.NotEqual(new[] { "" }, Column("SELECT ifnull(last_login,'') FROM User WHERE name='alice';"));
            Assert.Equal(new[] { "0" }, Column("SELECT new_user FROM User WHERE name='alice';"));
            // Logging in as bob loads his values (rate 1, volume 50) into both GlobleParam and
            // MessageListener.
            Assert.True(UserManager.Login("bob", "pw1"));
            Assert.Equal(1, GlobleParam.GetValue("tts_rate"));
            Assert.Equal(50, MessageListener.Instance.TTSVolume);
        }

        [Fact]
        public void U3_AddModifyAndRemoveUser()
        {
            // The book_mark and book_time values name the tables that AddUser is expected to
            // create empty.
            UserInfo carol = new UserInfo("carol", "", "默认场景", null, "读者") { role_name = "", book_mark = "BMcarol", book_time = "BTcarol" };

            Assert.True(UserManager.AddUser(carol));
            // Adding the same name a second time fails.
            Assert.False(UserManager.AddUser(carol));
            Assert.Empty(Column("SELECT book FROM BTcarol;"));
            Assert.Empty(Column("SELECT book_id FROM BMcarol;"));
            // The list is reloaded so Login can find carol. Her empty password must be accepted.
            UserManager.GetUserList(true);
            Assert.True(UserManager.Login("carol", ""));

            carol.role = "管理员";
            carol.role_name = "Carol C";
            carol.advar = "carol.png";
            Assert.True(UserManager.ModifyUser(carol));
            // The three fields are joined into one string so a single row compares all of them at
            // once.
            Assert.Equal(new[] { "管理员|Carol C|carol.png" }, Column("SELECT role||'|'||role_name||'|'||advar FROM User WHERE name='carol';"));

            Assert.True(UserManager.RemoveUser(carol));
            Assert.Empty(Column("SELECT name FROM User WHERE name='carol';"));
            // Removing the user also drops the two tables, so a second removal fails.
            Assert.Empty(Column("SELECT name FROM sqlite_master WHERE name IN ('BMcarol','BTcarol');"));
            Assert.False(UserManager.RemoveUser(carol));
        }

        [Fact]
        public void U4_RemoveBookFromEveryUser()
        {
            UserManager.GetUserList(true);

            // Book 20 must disappear from both of bob's tables and both of alice's, while bob's
            // book 10 stays.
            UserManager.RemoveBook(20);

            Assert.Equal(new[] { "10" }, Column("SELECT book FROM BTbob;"));
            Assert.Equal(new[] { "10" }, Column("SELECT book_id FROM BMbob;"));
            Assert.Empty(Column("SELECT book FROM BTalice;"));
            Assert.Empty(Column("SELECT book_id FROM BMalice;"));
        }

        private static CatalogViewModel Tree(string user)
        {
            // The root is a library with id -1. Refresh builds the tree from Library and Books and
            // checks the books listed in the user's book-time table.
            CatalogViewModel root = new CatalogViewModel(new Catalog { id = -1, name = "所有类别", parent_id = -1, IsLib = true });
            UserManager.GetUserList(true);
            root.Refresh(UserManager.FindUser(user));
            return root;
        }

        [Fact]
        public void U5_LibraryTreeWithTheUsersBooksChecked()
        {
            CatalogViewModel root = Tree("bob");

            Assert.Equal(new[] { "Stories", "Science" }, root.Children.ConvertAll(c => c.Cat.name).ToArray());
            // The third argument chooses between library ids (true) and book ids (false).
            CatalogViewModel fairy = CatalogViewModel.FindCat(root, 2, true);
            Assert.Equal(new[] { "Cinderella", "Snow White" }, fairy.Children.ConvertAll(c => c.Cat.name).ToArray());
            // Book 13 belongs to library 99, which does not exist, so it never enters the tree.
            Assert.Null(CatalogViewModel.FindCat(root, 13, false));

            CatalogViewModel cinderella = CatalogViewModel.FindCat(root, 10, false);
            // Bob's BTbob row for book 10 makes it checked and supplies the two times and
            // shell_type 2.
            Assert.True(cinderella.IsChecked);
            Assert.Equal("08:00", cinderella.Cat.time1);
            Assert.Equal("20:30", cinderella.Cat.time2);
            Assert.Equal(2, cinderella.Cat.shell_type);
            Assert.False(CatalogViewModel.FindCat(root, 11, false).IsChecked);
        }

        [Fact]
        public void U5_CheckingCascadesDownAndReevaluatesParents()
        {
            CatalogViewModel root = Tree("alice");
            CatalogViewModel stories = CatalogViewModel.FindCat(root, 1, true);
            CatalogViewModel fairy = CatalogViewModel.FindCat(root, 2, true);
            CatalogViewModel cinderella = CatalogViewModel.FindCat(root, 10, false);
            CatalogViewModel snowWhite = CatalogViewModel.FindCat(root, 11, false);

            // With one of two books checked, the parent shows null (mixed), and so does its own
            // parent.
            cinderella.IsChecked = true;
            Assert.Null(fairy.IsChecked);
            Assert.Null(stories.IsChecked);

            snowWhite.IsChecked = true;
            Assert.True(fairy.IsChecked);
            Assert.True(stories.IsChecked);
            Assert.Null(root.IsChecked);

            // Unchecking a library unchecks everything below it. Nothing else in alice's tree is
            // checked, so the root becomes false.
            stories.IsChecked = false;
            Assert.False(fairy.IsChecked);
            Assert.False(cinderella.IsChecked);
            Assert.False(snowWhite.IsChecked);
            Assert.False(root.IsChecked);
        }
    }
}

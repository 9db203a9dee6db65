using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DictionaryManager;
using KDMDBManager;
using KDMUtils;
using UsersManager;

namespace Example
{
    /// <summary>
    /// Does the host's part: makes the sample databases when there are none, calls DBManager.Init(),
    /// then lists the users, logs NAME in, shows NAME's library tree and looks up each WORD.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: mono Example.exe NAME PASSWORD WORD...");
                return 1;
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            if (!File.Exists(GlobleParam.DataPath + "Dictionary"))
            {
                CreateSample();
            }
            DBManager.Init();

            Console.WriteLine("Users:");
            foreach (UserInfo user in UserManager.GetUserList(true))
            {
                Console.WriteLine("  {0} ({1}, {2})", user.uname, user.role_name, user.role);
            }

            string name = args[0];
            Console.WriteLine("Login {0}: {1}", name, UserManager.Login(name, args[1]) ? "ok" : "refused");

            UserInfo found = UserManager.FindUser(name);
            if (found != null)
            {
                CatalogViewModel root = new CatalogViewModel(new Catalog { id = -1, name = "All", parent_id = -1, IsLib = true });
                root.Refresh(found);
                Console.WriteLine("Library of {0}:", name);
                PrintTree(root, 1);
            }

            foreach (DictionaryInfo info in VELRITIXDictionaryManager.Instance.DictLists)
            {
                for (int i = 2; i < args.Length; i++)
                {
                    var item = VELRITIXDictionaryManager.Instance.GetDictionary(info.id).GetItem(args[i]);
                    Console.WriteLine("[{0}] {1}: {2}", info.id, args[i], item == null ? "not found" : item.detail);
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs each part of sample.sql after its database's shipped schema. A part starts with a
        /// line "-- database NAME SCHEMA".
        /// </summary>
        static void CreateSample()
        {
            string[] parts = Regex.Split(File.ReadAllText(GlobleParam.APP_PATH + "sample.sql"), @"^-- database (\S+) (\S+)\r?$", RegexOptions.Multiline);
            for (int i = 1; i + 2 < parts.Length; i += 3)
            {
                DBOper db = new DBOper(GlobleParam.DataPath + parts[i]);
                db.ExecuteNonQuery(File.ReadAllText(GlobleParam.DataPath + parts[i + 1]) + parts[i + 2]);
            }
        }

        static void PrintTree(CatalogViewModel node, int depth)
        {
            foreach (CatalogViewModel child in node.Children)
            {
                string mark = child.IsChecked == null ? "[-]" : child.IsChecked.Value ? "[x]" : "[ ]";
                Console.WriteLine("{0}{1} {2}", new string(' ', depth * 2), mark, child.Cat.name);
                PrintTree(child, depth + 1);
            }
        }
    }
}

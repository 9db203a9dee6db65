/*
 * Manages user accounts in a WPF control: a user list loaded through UserManager, editors for the
 * selected user's role, display name and avatar, and a catalog tree whose checked entries, each
 * with two times, become rows of that user's book_time table. Selecting a user fills the editors
 * and rebuilds the tree from the one root view model. Moving within the tree saves the time
 * editors into the node being left, and Modify saves the current node before writing role data and
 * rewriting book_time. Adding and deleting run SQL on the client database and reload the list, and
 * a guard protects the last administrator.
 */
namespace UsersManager
{
    using KDMControls.Controls;
    using KDMDBManager;
    using KDMUtils;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class AdminUser : UserControl
    {
        /// <summary>
        /// The single root node of the catalog tree; it is reused for every user and refilled per
        /// user through Refresh.
        /// </summary>
        private CatalogViewModel viewModel;

        public AdminUser()
        {
            this.InitializeComponent();
            // The root is a library node with id -1, so CheckCatalogChildren only descends through
            // it and never writes a row for it.
            this.viewModel = new CatalogViewModel(new Catalog { id = -1, name = "所有类别", parent_id = -1, IsLib = true });
            this.treeCatalog.DataContext = new System.Windows.Data.ObjectDataProvider { ObjectInstance = new System.Collections.ObjectModel.ObservableCollection<CatalogViewModel> { this.viewModel } };
        }

        /// <summary>
        /// Makes a name usable as an SQLite identifier by wrapping it in double quotes and doubling
        /// any quote inside, e.g. ab"c becomes "ab""c"; null becomes "".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        private void btnPassword_Click(object sender, RoutedEventArgs e)
        {
            UserInfo selectedItem = (UserInfo) this.ListUsers.SelectedItem;
            if (selectedItem != null)
            {
                new ModifyPassword(selectedItem).ShowDialog();
            }
        }

        private void btnModifyAdvar_Click(object sender, RoutedEventArgs e)
        {
            UserInfo selectedItem = (UserInfo) this.ListUsers.SelectedItem;
            if (selectedItem != null)
            {
                OpenFileDialog dialog = new OpenFileDialog {
                    Filter = "图像文件 (*.jpg,*.png)|*.jpg;*.png|All Files (*.*)|*.*"
                };
                // ShowDialog returns a nullable bool, so a closed or cancelled dialog counts as
                // false.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    string fileName = dialog.FileName;
                    // Nothing is copied or stored unless the file loads as an image.
                    ImageSource image = Package.GetImage(fileName);
                    if (image != null)
                    {
                        // A new GUID per upload keeps names unique, so File.Copy never meets an
                        // existing target; the extension of the source is kept.
                        string advarPath = GlobleParam.APP_PATH + @"Medias\Advar\" + Guid.NewGuid().ToString() + Path.GetExtension(fileName);
                        this.imgAdvar.Source = image;
                        // CreateDirectory does nothing if the folder already exists.
                        Directory.CreateDirectory(Path.GetDirectoryName(advarPath));
                        File.Copy(fileName, advarPath);
                        if (selectedItem != null)
                        {
                            SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@advar", advarPath), new SQLiteParameter("@name", selectedItem.uname) };
                            // Only the database row gets the new path; the list reflects it after
                            // the next Refresh.
                            DBManager.ExecuteClientDB("UPDATE User SET advar=@advar WHERE name=@name;", parameters);
                        }
                    }
                }
            }
        }

        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            // The time editors are saved into the selected node here because
            // treeCatalog_SelectedItemChanged only saves a node when another node is selected.
            CatalogViewModel model = this.treeCatalog.SelectedItem as CatalogViewModel;
            if (model != null)
            {
                model.Cat.time1 = this.timeControl1.GetTime();
                model.Cat.time2 = this.timeControl2.GetTime();
            }
            UserInfo selectedItem = (UserInfo) this.ListUsers.SelectedItem;
            if (selectedItem != null)
            {
                string sql = "UPDATE User SET role=@role,role_name=@role_name WHERE name=@name;";
                try
                {
                    // The role is taken from the combo box text and the display name from the text
                    // box as they stand.
                    SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@name", selectedItem.uname), new SQLiteParameter("@role", this.cmbRole.Text), new SQLiteParameter("@role_name", this.txtRoleName.Text) };
                    DBManager.ExecuteClientDB(sql, parameters);
                    // Runs inside the try, so a failed book_time rewrite reports the whole change
                    // as failed and skips the Refresh.
                    this.CheckCatalog(selectedItem);
                }
                catch (Exception exception)
                {
                    KDMLogger.Instance.Error("修改用户失败!" + exception.Message);
                    KDMTextHint.Instance.ShowHint("修改用户失败!", 30, 250, System.Windows.Media.Colors.Red);
                    return;
                }
                KDMTextHint.Instance.ShowHint("修改用户成功!", 30, 250, System.Windows.Media.Colors.Green);
                this.Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the user's book_time table from the tree as one batch.
        /// </summary>
        private void CheckCatalog(UserInfo user)
        {
            List<string> sqls = new List<string>();
            // The batch always starts with the delete, so entries unchecked since the last save
            // lose their rows.
            sqls.Add(string.Format(DBManager.GetSQL("DeleteBookTime"), user.book_time));
            foreach (CatalogViewModel model in this.treeCatalog.Items)
            {
                this.CheckCatalogChildren(user, model, sqls);
            }
            if (sqls.Count > 0)
            {
                DBManager.ExecuteClientDB(sqls);
            }
        }

        /// <summary>
        /// Walks the tree: library nodes are only descended into, and each other node adds one
        /// InsertBookTime statement when checked.
        /// </summary>
        private void CheckCatalogChildren(UserInfo user, CatalogViewModel root, List<string> sqls)
        {
            if (root != null)
            {
                if (root.Cat.IsLib)
                {
                    foreach (CatalogViewModel model in root.Children)
                    {
                        this.CheckCatalogChildren(user, model, sqls);
                    }
                }
                else if (root.IsChecked.HasValue && root.IsChecked.Value)
                {
                    sqls.Add(string.Format(DBManager.GetSQL("InsertBookTime"), user.book_time, root.Cat.id, root.Cat.shell_type, root.Cat.shell_position, root.Cat.time1, root.Cat.time2, root.Cat.default_dict));
                }
            }
        }

        /// <summary>
        /// Returns false for a null user, an empty name or a name already in the cached list,
        /// showing a hint for the last two cases.
        /// </summary>
        private bool CheckUserName(UserInfo ui)
        {
            if (ui != null)
            {
                if (string.IsNullOrEmpty(ui.uname))
                {
                    KDMTextHint.Instance.ShowHint("添加用户失败：账号不能为空", 20, 300, System.Windows.Media.Colors.Red);
                    return false;
                }
                // FindUser searches the list that Refresh last loaded, not the database.
                if (UserManager.FindUser(ui.uname) != null)
                {
                    KDMTextHint.Instance.ShowHint("添加用户失败：用户名已经存在", 20, 300, System.Windows.Media.Colors.Red);
                    return false;
                }
                return true;
            }
            return false;
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            UserInfo user = new UserInfo();
            TextInputWindow window = new TextInputWindow();
            window.SetHeader("请输入新增账号名称：");
            if (window.showDialog() == TextInputWindow.EDialogResult.OK)
            {
                user.uname = window.Text;
                if (this.CheckUserName(user))
                {
                    // New accounts start as readers with empty avatar and display name.
                    user.role = "读者";
                    user.role_name = "";
                    user.scene = "默认场景";
                    // Per-user table names come from the account name, e.g. tom gives BMtom and
                    // BTtom.
                    user.book_mark = "BM" + user.uname;
                    user.book_time = "BT" + user.uname;
                    user.advar = "";
                    user.last_login = DateTime.Today;
                    SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@name", user.uname), new SQLiteParameter("@advar", user.advar), new SQLiteParameter("@scene", user.scene), new SQLiteParameter("@role", user.role), new SQLiteParameter("@role_name", user.role_name), new SQLiteParameter("@book_mark", user.book_mark), new SQLiteParameter("@book_time", user.book_time), new SQLiteParameter("@last_login", user.last_login) };
                    DBManager.ExecuteClientDB(DBManager.GetSQL("InsertUser"), parameters);
                    try
                    {
                        // Clears any tables left over with these names; a drop of a missing table
                        // throws, and that is ignored.
                        DBManager.ExecuteClientDB("DROP TABLE " + QuoteName(user.book_mark), null);
                        DBManager.ExecuteClientDB("DROP TABLE " + QuoteName(user.book_time), null);
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        DBManager.ExecuteClientDB("CREATE TABLE " + QuoteName(user.book_mark) + "(id INTEGER PRIMARY KEY,name,book_id INTEGER,page_idx INTEGER);");
                        DBManager.ExecuteClientDB("CREATE TABLE " + QuoteName(user.book_time) + "(book INTEGER PRIMARY KEY,time1 TEXT, time2 TEXT,shell_type INTEGER DEFAULT 0, shell_position INTEGER DEFAULT -1,default_dict INTEGER DEFAULT 0);");
                    }
                    catch (Exception exception)
                    {
                        KDMLogger.Instance.Error(string.Format("建立用户{0}失败!", user.uname) + exception.Message);
                        KDMTextHint.Instance.ShowHint(string.Format("建立用户{0}失败!", user.uname), 20, 300, System.Windows.Media.Colors.Red);
                        // If either table can't be created, the user row inserted above is removed
                        // again.
                        DBManager.ExecuteClientDB("DELETE FROM User WHERE name=@name;", new SQLiteParameter[] { new SQLiteParameter("@name", user.uname) });
                        return;
                    }
                    this.Refresh();
                    // The account is looked up again after Refresh because the reload creates new
                    // UserInfo objects.
                    this.ListUsers.SelectedItem = UserManager.FindUser(user.uname);
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            UserInfo selectedItem = (UserInfo) this.ListUsers.SelectedItem;
            if (selectedItem != null)
            {
                // Shows its own message and returns false when this is the only administrator.
                if (this.CanModifyOrDelete(selectedItem))
                {
                    if (KDMMessageInfo.Instance.Show("确认删除账号", "您确定删除账号 " + selectedItem.uname + " 吗?", false))
                    {
                        try
                        {
                            // The row is deleted before the tables are dropped, so any failure
                            // after it leaves the account gone from the list.
                            DBManager.ExecuteClientDB("DELETE FROM User WHERE name=@name;", new SQLiteParameter[] { new SQLiteParameter("@name", selectedItem.uname) });
                            DBManager.ExecuteClientDB("DROP TABLE " + QuoteName(selectedItem.book_mark), null);
                            DBManager.ExecuteClientDB("DROP TABLE " + QuoteName(selectedItem.book_time), null);
                        }
                        catch (Exception)
                        {
                            string message = string.Format("删除用户{0}失败！", selectedItem.uname);
                            KDMLogger.Instance.Error(message);
                            KDMTextHint.Instance.ShowHint(message, 20, 220, System.Windows.Media.Colors.Red);
                        }
                        // Runs after success or failure so the list matches the database.
                        this.Refresh();
                    }
                }
            }
        }

        private void ListUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the routed event handled so it goes no further up the element tree.
            e.Handled = true;
            UserInfo selectedItem = (UserInfo) this.ListUsers.SelectedItem;
            if (selectedItem == null)
            {
                // With no selection every editor is disabled, but the name, role and avatar fields
                // keep the values they last showed.
                this.btnDelete.IsEnabled = false;
                this.btnPassword.IsEnabled = false;
                this.btnModify.IsEnabled = false;
                this.treeCatalog.IsEnabled = false;
                this.btnModifyAdvar.IsEnabled = false;
                this.timeControl1.IsEnabled = false;
                this.timeControl2.IsEnabled = false;
                this.cmbRole.IsEnabled = false;
                this.txtRoleName.IsEnabled = false;
            }
            else
            {
                this.btnDelete.IsEnabled = true;
                this.btnPassword.IsEnabled = true;
                this.btnModify.IsEnabled = true;
                this.btnModifyAdvar.IsEnabled = true;
                this.treeCatalog.IsEnabled = true;
                this.timeControl1.IsEnabled = true;
                this.timeControl2.IsEnabled = true;
                this.cmbRole.IsEnabled = true;
                this.txtRoleName.IsEnabled = true;
                this.imgAdvar.Source = Package.GetImage(selectedItem.advar);
                this.txtName.Text = selectedItem.uname;
                this.txtRoleName.Text = selectedItem.role_name;
                // Setting the role raises cmbRole_SelectionChanged, which already sees this user
                // as selected.
                this.cmbRole.SelectedValue = selectedItem.role;
                // The tree is emptied and the same root re-added after it has been refilled for
                // this user.
                this.treeCatalog.Items.Clear();
                this.viewModel.Refresh(selectedItem);
                this.treeCatalog.Items.Add(this.viewModel);
                // Forces a layout pass before SelectedItem is read below.
                this.treeCatalog.UpdateLayout();
                CatalogViewModel model = this.treeCatalog.SelectedItem as CatalogViewModel;
                if (model != null)
                {
                    this.timeControl1.SetTime(model.Cat.time1);
                    this.timeControl2.SetTime(model.Cat.time2);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Refresh();
            // Selecting the first user raises SelectionChanged, which fills the editors.
            this.ListUsers.SelectedIndex = 0;
        }

        private void Refresh()
        {
            // Clearing the items also clears the current selection.
            this.ListUsers.Items.Clear();
            // true makes UserManager reload all users from the database, sorted by name.
            List<UserInfo> userList = UserManager.GetUserList(true);
            foreach (UserInfo info in userList)
            {
                this.ListUsers.Items.Add(info);
            }
        }

        /// <summary>
        /// Returns false only when the user is the sole administrator; a failing query is logged
        /// and still returns true.
        /// </summary>
        private bool CanModifyOrDelete(UserInfo ui)
        {
            if (ui == null)
            {
                return false;
            }
            try
            {
                // The aggregate returns one row: the administrator count and a name from an
                // administrator row; with exactly one administrator it is that account's name.
                using (SQLiteDataReader reader = DBManager.QueryClientDB("SELECT name,COUNT(*) FROM User WHERE role='管理员';"))
                {
                    // With only alice as administrator, alice gives false; with alice and bob the
                    // count is 2 and any user passes.
                    if (reader.Read() && (reader.GetInt32(1) == 1) && (reader.GetString(0) == ui.uname))
                    {
                        KDMMessageInfo.Instance.Show("用户管理", @"不能删除最后一个管理员账号!", true);
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                KDMLogger.Instance.Error(string.Format("删除用户{0}失败：{1}", ui.uname, exception.Message));
            }
            return true;
        }

        private void cmbRole_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UserInfo selectedItem = (UserInfo) this.ListUsers.SelectedItem;
            if (selectedItem != null)
            {
                ComboBoxItem selectedRole = (ComboBoxItem) this.cmbRole.SelectedItem;
                // Triggers only when an administrator is switched to another role while being the
                // last administrator.
                if (((selectedItem != null) && (selectedItem.role == "管理员")) && ((selectedRole.Content.ToString() != "管理员") && !this.CanModifyOrDelete(selectedItem)))
                {
                    // Restores the administrator role; the resulting SelectionChanged sees that
                    // role and does nothing more.
                    this.cmbRole.SelectedValue = "管理员";
                }
            }
        }

        /// <summary>
        /// Keeps per-node times in memory: the node being left takes the editor values, and the new
        /// node fills the editors unless it is a library node or none.
        /// </summary>
        private void treeCatalog_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CatalogViewModel oldValue = e.OldValue as CatalogViewModel;
            if (oldValue != null)
            {
                oldValue.Cat.time1 = this.timeControl1.GetTime();
                oldValue.Cat.time2 = this.timeControl2.GetTime();
            }
            CatalogViewModel selectedItem = this.treeCatalog.SelectedItem as CatalogViewModel;
            if ((selectedItem == null) || selectedItem.Cat.IsLib)
            {
                this.timeControl1.IsEnabled = false;
                this.timeControl2.IsEnabled = false;
            }
            else
            {
                this.timeControl1.IsEnabled = true;
                this.timeControl2.IsEnabled = true;
                this.timeControl1.SetTime(selectedItem.Cat.time1);
                this.timeControl2.SetTime(selectedItem.Cat.time2);
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}

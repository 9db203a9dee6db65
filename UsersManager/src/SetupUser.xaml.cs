/*
 * Lets the current user view and edit their profile. The constructor fills the avatar, name and
 * role fields from UserManager.CurrentUser. The button handlers open the password dialog, save the
 * role name, or replace the avatar. Edits are written to the User table of the client database,
 * with the row matched on the user's name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using System.Data.SQLite;
using KDMControls.Controls;
using KDMUtils;

namespace UsersManager
{
    /// <summary>
    /// SetupUser.xaml 的交互逻辑
    /// </summary>
    public partial class SetupUser : UserControl
    {
        public SetupUser()
        {
            InitializeComponent();

            //填充控件
            UserInfo user = UserManager.CurrentUser;
            imgAdvar.Source = KDMDBManager.Package.GetImage(user.advar);
            txtName.Content = user.uname;
            txtRoleName.Text = user.role_name;
            txtRole.Text = user.role;
        }

        private void btnPassword_Click(object sender, RoutedEventArgs e)
        {
            new ModifyPassword(UserManager.CurrentUser).ShowDialog();
        }

        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            string sql = "UPDATE User SET role_name=@role_name WHERE name=@name;";

            try
            {
                // Parameters are bound by name, so their order in the array does not matter.
                SQLiteParameter[] parmas = 
                { 
                    new SQLiteParameter("@name",UserManager.CurrentUser.uname),
                    new SQLiteParameter("@role_name",txtRoleName.Text),
                };
                KDMDBManager.DBManager.ExecuteClientDB(sql, parmas);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and a red hint is shown, and the method returns
                // before the green success hint.
                KDMLogger.Instance.Error("修改个人资料失败!" + ex.Message);
                KDMTextHint.Instance.ShowHint("修改个人资料失败!", 30, 250, Colors.Red);
                return;
            }
            KDMTextHint.Instance.ShowHint("修改个人资料成功!", 30, 250, Colors.Green);
            return;
        }

        private void btnModifyAdvar_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "图像文件 (*.jpg,*.png)|*.jpg;*.png|All Files (*.*)|*.*";
            if (dialog.ShowDialog() == true)
            {
                string file = dialog.FileName;
                ImageSource pic;
                string path;
                // The image is loaded first, and nothing is copied or saved when GetImage returns
                // null.
                pic = KDMDBManager.Package.GetImage(file);
                if (pic != null)
                {
                    // The copy gets a fresh GUID file name with the source extension, such as
                    // Medias\Advar\<guid>.png under APP_PATH, so a repeated upload never
                    // overwrites an earlier file.
                    path = GlobleParam.APP_PATH + "Medias\\Advar\\"+ Guid.NewGuid().ToString()+ Path.GetExtension(file);
                    imgAdvar.Source = pic;

                    //把图片拷贝到目录下
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.Copy(file, path);

                    //修改表中的数据
                    SQLiteParameter[] parmas =
                    {
                        new SQLiteParameter("@advar",path),
                        new SQLiteParameter("@name",UserManager.CurrentUser.uname),
                    };
                    KDMDBManager.DBManager.ExecuteClientDB("UPDATE User SET advar=@advar WHERE name=@name;", parmas);
                }
            }
        }
    }
}

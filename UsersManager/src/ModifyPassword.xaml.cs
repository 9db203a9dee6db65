/*
 * A dialog that changes a user's password. When OK is clicked, it checks the old password and the
 * repeated new password, then stores the MD5 hash of the new password in the User table and in the
 * UserInfo object it was given. Checks that fail turn their labels and boxes red, and checks that
 * pass reset them to black.
 */
using KDMControls.Controls;
using KDMDBManager;
using KDMUtils;
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UsersManager
{
    /// <summary>
    /// ModifyPassword.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyPassword : Window
    {
        /// <summary>
        /// Supplied by the caller. Its pwd is read by the old-password check and replaced after a
        /// successful update.
        /// </summary>
        private UserInfo user;

        public ModifyPassword(UserInfo userInfo)
        {
            InitializeComponent();
            user = userInfo;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (ValidatePwd())
            {
                // A parameterized update matched by user name, so every row with that name is
                // changed.
                DBManager.ExecuteClientDB("UPDATE User SET pwd=@pwd WHERE name=@name;", new SQLiteParameter[]
                {
                    new SQLiteParameter("@pwd", KDMUtil.GetMd5Hash(NewPwd.Password)),
                    new SQLiteParameter("@name", user.uname)
                });
                // Keeps the shared object in step with the database, so a later change in the same
                // session is checked against the new password.
                user.pwd = KDMUtil.GetMd5Hash(NewPwd.Password);
                Close();
                KDMTextHint.Instance.ShowHint("修改密码成功", 30, 200, Colors.Green);   
            }
        }

        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool ValidatePwd()
        {
            bool result = true;

            // The old password is hashed and uppercased, and the result must equal the stored pwd
            // exactly.
            if (KDMUtil.GetMd5Hash(OldPwd.Password).ToUpper() != user.pwd)
            {
                txtOldPwd.Foreground = new SolidColorBrush(Colors.Red);
                OldPwd.Foreground = new SolidColorBrush(Colors.Red);
                result = false;
            }
            else
            {
                txtOldPwd.Foreground = new SolidColorBrush(Colors.Black);
                OldPwd.Foreground = new SolidColorBrush(Colors.Black);
            }

            // This check runs even if the old-password check failed, so one click colors both
            // groups.
            if (NewPwd.Password != RepeatPwd.Password)
            {
                txtNewPwd.Foreground = new SolidColorBrush(Colors.Red);
                txtRepeatPwd.Foreground = new SolidColorBrush(Colors.Red);
                NewPwd.Foreground = new SolidColorBrush(Colors.Red);
                RepeatPwd.Foreground = new SolidColorBrush(Colors.Red);
                result = false;
            }
            else
            {
                txtNewPwd.Foreground = new SolidColorBrush(Colors.Black);
                txtRepeatPwd.Foreground = new SolidColorBrush(Colors.Black);
                NewPwd.Foreground = new SolidColorBrush(Colors.Black);
                RepeatPwd.Foreground = new SolidColorBrush(Colors.Black);
            }

            return result;
        }
    }
}

namespace UsersManager
{
    using KDMUtils;
    using System;

    public class UserInfo
    {
        public UserInfo()
        {
        }

        public UserInfo(string _uname, string _advar, string _scene, string _pwd, string _role)
        {
            this.uname = _uname;
            this.advar = _advar;
            this.scene = _scene;
            this.pwd = _pwd;
            this.role = _role;
        }

        public string advar { get; set; }

        public string book_mark { get; set; }

        public string book_time { get; set; }

        public int loginTimes { get; set; }

        public string music_margin { get; set; }

        public float music_volume { get; set; }

        public int new_user { get; set; }

        public string pwd { get; set; }

        public string role { get; set; }

        public string role_name { get; set; }

        public string scene { get; set; }

        public string uname { get; set; }

        public DateTime last_login { get; set; }

        public int volume { get; set; }
    }
}

/*
 * Gives UserInfo two constructors, one empty and one taking five strings, plus a settable login
 * counter.
 */
namespace UsersManager
{
    using KDMUtils;
    using System;

    public partial class UserInfo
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

        /// <summary>
        /// Neither constructor sets this, so every new instance starts at zero.
        /// </summary>
        public int loginTimes { get; set; }
    }
}

/*
 * Orders users by uname using string.CompareTo, which compares culture-sensitively.
 */
namespace UsersManager
{
    using System;
    using System.Collections.Generic;

    public class UserInfoComparer : IComparer<UserInfo>
    {
        public int Compare(UserInfo x, UserInfo y)
        {
            return x.uname.CompareTo(y.uname);
        }
    }
}

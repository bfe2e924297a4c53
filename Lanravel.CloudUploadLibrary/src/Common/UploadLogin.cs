using System;

namespace Lanravel.CloudUploadLibrary.Common
{
    [Serializable]
    public class UploadLogin
    {
        public UploadServer Server { get; set; }

        public string Account { get; set; }

        public string Password { get; set; }

        public long PersonID { get; set; }

        public string PersonName { get; set; }


        /// <summary>
        /// 同じサーバーに同じアカウントでログインしているか
        /// </summary>
        public override bool Equals(object obj)
        {
            // PersonID and PersonName are not compared, so two logins differing only in those
            // count as the same login.
            var login = obj as UploadLogin;
            return login != null
                && Server.Address == login.Server.Address
                && Account == login.Account
                && Password == login.Password;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal logins hash alike; the
            // newline keeps "ab"+"c" apart from "a"+"bc".
            return (Server.Address + "\n" + Account + "\n" + Password).GetHashCode();
        }
    }
}

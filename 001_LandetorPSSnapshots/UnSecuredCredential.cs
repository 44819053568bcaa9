/*
 * Holds one stored credential row and converts its password to and from encrypted text through
 * Crypto, using the key and IV constants declared here.
 */
using Landetor.PS.Snapshots.Licensing;
using System;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Wrapper to secure tbl_SnapshotCredential from database to store encrypted password
    /// </summary>
    [Serializable()]
    public class UnSecuredCredential
    {
        const string PROPERTY_KEY = "4J2LxHAH3sKpXoDa48OoiF6/KnEWpYCc";
        const string PROPERTY_IV = "vr19M+WwVpU=";

        public Guid SnapshotCredentialUID;
        public string UserName;
        public string Password;
        public string ModifiedByUserName;
        public string CreatedByUserName;
        public DateTime ModifiedDateTime;
        public DateTime CreatedDateTime;

        /// <summary>
        /// Both methods pass the same key and IV, so output of EncryptPassword is read back by
        /// DecryptPassword; neither touches the Password field.
        /// </summary>
        public string EncryptPassword(string password)
        {
            return Crypto.EncryptString(password, PROPERTY_KEY, PROPERTY_IV);
        }

        public string DecryptPassword(string encryptedPassword)
        {
            return Crypto.DecryptString(encryptedPassword, PROPERTY_KEY, PROPERTY_IV);
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using MelnoTor._0.Common;

namespace PACT.COMMON
{
    public static class Util
    {
        private static readonly object _CryptoLock = new object();

        // FeatureID of the Accounts dimension (2 = accounts, 3 = products).
        public static long AccountCostCenterID
        {
            get { return 2; }
        }

        /// <summary>
        /// Encrypts a password with the key (the user name, or "") through PACTCryptoEngine.
        /// </summary>
        public static string EncryptString(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            lock (_CryptoLock)
            {
                string oldKey = PACTCryptoEngine.SecurityKey;
                try
                {
                    PACTCryptoEngine.SecurityKey = key ?? string.Empty;
                    return PACTCryptoEngine.Encrypt(text, true);
                }
                finally
                {
                    PACTCryptoEngine.SecurityKey = oldKey;
                }
            }
        }

        /// <summary>
        /// Decrypts with the key; a text that does not decrypt with it is returned unchanged, which is
        /// how the sign-in code sees that it must try the next key.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;
            lock (_CryptoLock)
            {
                string oldKey = PACTCryptoEngine.SecurityKey;
                try
                {
                    PACTCryptoEngine.SecurityKey = key ?? string.Empty;
                    return PACTCryptoEngine.Decrypt(text, true);
                }
                catch (Exception)
                {
                    return text;
                }
                finally
                {
                    PACTCryptoEngine.SecurityKey = oldKey;
                }
            }
        }

        /// <summary>
        /// Empty when the new password may be used, otherwise the reason it may not.
        /// </summary>
        public static string ValidatePassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Trim().Length == 0)
                return "Password should not be empty.";
            foreach (char c in password)
            {
                if (char.IsWhiteSpace(c))
                    return "Password should not contain spaces.";
            }
            return string.Empty;
        }

        /// <summary>
        /// True when the user name asked for is the signed-in user of the request's token.
        /// </summary>
        public static bool VerifyUser(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(SessionManager.UserName))
                return false;
            return string.Equals(userName.Trim(), SessionManager.UserName.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The payroll month is the first day of the month of the date.
        /// </summary>
        public static void SetPayrollMonth(DateTime date)
        {
            SessionManager.PayrollMonth = new DateTime(date.Year, date.Month, 1);
        }

        // Runs a parameterised query on the company database.
        internal static DataSet GetDataSet(int companyIndex, string query, params SqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            using (SqlConnection cn = new SqlConnection(ConnectionLog.GetConnection(companyIndex)))
            using (SqlCommand cmd = new SqlCommand(query, cn))
            {
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddRange(parameters);
                new SqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }
    }
}

/*
 * Stores and reads the account ID, user name and password in the registry under one subkey, and
 * uses the saved values to call web services for login, validation, subscriptions and account
 * options. The user name and password readers try the current-user hive first and fall back to the
 * local-machine hive when a subkey or value is missing. Their setters write both hives, while the
 * account ID is kept only under the current user. The password is stored as Base64 text made by
 * EncryptPassword, and DecryptPassword reverses it with the same derived key and IV. The Has*
 * properties read these values back so that dialogs and TryAutoUpdate can report whether
 * everything needed is saved.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using LegacyWebService;
using System.Linq;

namespace AccountInfoLibrary
{
    /// <summary>
    /// Provides access to account info as saved in the registry
    /// after the user first starts using an application.
    /// </summary>
    public static class AccountInfo
    {
        /// <summary>
        /// Subkey path used by every registry read and write here, under either HKEY_CURRENT_USER
        /// or HKEY_LOCAL_MACHINE.
        /// </summary>
        private const string ACCOUNT_INFO_KEY = @"SOFTWARE\PelmeVo\Account Info";
        /// <summary>
        /// Secret text used as both the password and the salt for key derivation in EncryptPassword
        /// and DecryptPassword, and appended to the input in ComputeHash. Changing it leaves every
        /// saved password undecryptable.
        /// </summary>
        private const string PASS_KEY = "PASS_KEY_PLACEHOLDER";

        /// <summary>
        /// Returns true if the account ID has been saved in the registry.
        /// </summary>
        public static bool HasAccountID
        {
            // Relies on AccountID turning any missing, unreadable or malformed "ua" value into
            // Guid.Empty, so the all-zero GUID counts as not saved.
            get { return AccountID != Guid.Empty; }
        }

        /// <summary>
        /// Returns true if the password has been saved in the registry.
        /// </summary>
        public static bool HasPassword
        {
            // Goes through Password, so the saved text is decrypted first. A stored value that
            // fails to decode or decrypt throws from here instead of returning false;
            // HasCompleteInfo is what absorbs that.
            get { return ((Password.Length == 0) == false); }
        }

        /// <summary>
        /// Returns true if the username has been saved in the registry.
        /// </summary>
        public static bool HasUserName
        {
            get
            {
                string temp = UserName;

                // Check HelpDesk usernames to be sure it doesn't contain that as when the username is saved to the registry with their initial install.
                string[] result = temp.Split(new string[] { "@helpdesk" }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting on "@helpdesk" with empty pieces removed gives two or more entries
                // only when the marker has text on both sides. For example, "tech@helpdeskx" gives
                // ["tech","x"] and returns true here, while "tech@helpdesk" gives one entry and
                // falls through to the length test.
                if (result.Length > 1)
                    return (true);

                // Any non-empty name counts as saved, helpdesk or not. The empty string that
                // UserName returns for a missing value counts as not saved.
                return ((temp.Length == 0) == false);
            }
        }

        /// <summary>
        /// Returns true if the account information has been saved in the registry.
        /// </summary>
        public static bool HasCompleteInfo
        {
            get
            {
                try
                {
                    // Evaluated left to right with short-circuiting, so the account ID is checked
                    // first. Any exception from the readers, such as a stored password that cannot
                    // be decrypted, yields false.
                    return (HasAccountID && HasUserName && HasPassword);
                }
                catch
                { }
                return (false);
            }
        }

        /// <summary>Prompts the user with a dialog to enter UserName and Password.</summary>
        public static bool PromptForInfo(IWin32Window owner = null)
        {
            AccountInfoEditor edit = new AccountInfoEditor { PelmeVoDesktopServer = true };
            // Blocks until the dialog closes. The DialogResult is not consulted, because the
            // outcome is judged by re-reading the registry afterwards.
            DialogResult result = edit.ShowDialog(owner);
            edit.Dispose();
            // True only if the ID, user name and password are all saved now, whether the user
            // pressed OK or cancelled.
            return (HasCompleteInfo);
        }

        /// <summary>Prompts the user with a dialog to enter UserName and Password.</summary>
        public static void PromptForInfo()
        {
            // A call with no arguments binds to this overload rather than the one with an optional
            // owner, because C# prefers the candidate that needs no defaulted parameters. The form
            // is shown without waiting, is not disposed here and nothing is returned.
            AccountInfoEditor edit = new AccountInfoEditor { PelmeVoDesktopServer = true };
            edit.Show();
        }

        /// <summary>
        /// Any problems, returns Guid.Empty.
        /// </summary>
        public static Guid AccountID
        {
            get
            {
                try
                {
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    // OpenSubKey returns null when the subkey is absent, so the following GetValue
                    // throws, and the bare catch turns that into Guid.Empty.
                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);
                    object o = key.GetValue(@"ua");

                    if (o == null)
                        return (Guid.Empty);

                    // A value that is not a GUID string throws FormatException here, which also
                    // ends in Guid.Empty.
                    Guid result = new Guid(o.ToString());

                    return (result);
                }
                catch
                { }
                return (Guid.Empty);
            }
            set
            {
                try
                {
                    // Writes only to the current-user hive, creating the subkey if needed; the
                    // Guid is stored in string form, which the getter parses back. Failures such
                    // as denied access are silently ignored.
                    Registry.CurrentUser.CreateSubKey(ACCOUNT_INFO_KEY).SetValue(@"ua", value);
                }
                catch
                { }
            }
        }

        /// <summary>Any problems, returns String.Empty.</summary>
        public static string UserName
        {
            get
            {
                try
                {
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);
                    // A missing subkey makes key null and throws here, and a missing value makes o
                    // null and throws on ToString below. Either NullReferenceException routes
                    // control to the local-machine fallback. Other exceptions, such as access
                    // errors, are not caught and reach the caller.
                    object o = key.GetValue(@"un");

                    return (o.ToString());
                }
                catch (NullReferenceException)
                {
                    // Fallback for a name missing under the current user. It reads the same value
                    // from the local-machine hive and returns "" instead of throwing at each
                    // missing step.
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");

                    if (baseKey == null)
                        return ("");

                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);

                    if (key == null)
                        return ("");

                    object o = key.GetValue(@"un");

                    if (o == null)
                        return ("");

                    return (o.ToString());
                }
            }
            set
            {
                try
                {
                    // Written to both hives, current user first. If the local-machine write fails,
                    // for example without rights to that hive, the current-user value stays
                    // written and the error is discarded.
                    Registry.CurrentUser.CreateSubKey(ACCOUNT_INFO_KEY).SetValue(@"un", value);
                    Registry.LocalMachine.CreateSubKey(ACCOUNT_INFO_KEY).SetValue(@"un", value);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Returns RawText (decrypted), or empty string if it doesn't exist.
        /// </summary>
        public static string Password_RawText
        {
            get
            {
                try
                {
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);
                    // Same null-driven fallback as UserName, but the text is decrypted. A corrupt
                    // stored value therefore throws FormatException or CryptographicException from
                    // DecryptPassword, which this catch does not handle.
                    object o = key.GetValue("pw");

                    return (DecryptPassword(o.ToString()));
                }
                catch (NullReferenceException)
                {
                    // Local-machine fallback, which returns an empty string at each missing step
                    // rather than throwing.
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");

                    if (baseKey == null)
                        return ("");

                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);

                    if (key == null)
                        return ("");

                    object o = key.GetValue("pw");

                    if (o == null)
                        return ("");

                    return (DecryptPassword(o.ToString()));
                }
            }
            set
            {
                try
                {
                    // Key and IV come from the fixed secret, so encrypting the same input twice
                    // gives identical text in both hives. As with UserName, a failed local-machine
                    // write leaves the current-user value in place.
                    Registry.CurrentUser.CreateSubKey(ACCOUNT_INFO_KEY).SetValue("pw", EncryptPassword(value));
                    Registry.LocalMachine.CreateSubKey(ACCOUNT_INFO_KEY).SetValue("pw", EncryptPassword(value));
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Returns Encrypted Text, or empty string if it doesn't exist.
        /// </summary>
        public static string Password_Encrypted
        {
            get
            {
                try
                {
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.CurrentUser, "");
                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);
                    // Returns the stored Base64 ciphertext unchanged, using the same lookup order
                    // as Password_RawText.
                    object o = key.GetValue("pw");

                    return (o.ToString());
                }
                catch (NullReferenceException)
                {
                    RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");

                    if (baseKey == null)
                        return ("");

                    RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);

                    if (key == null)
                        return ("");

                    object o = key.GetValue("pw");

                    if (o == null)
                        return ("");

                    return (o.ToString());
                }
            }
        }

        /// <summary>
        /// Decrypts whatever Password_Encrypted finds, giving the same text as Password_RawText.
        /// The web-service calls below pass this decrypted value for their password arguments.
        /// </summary>
        public static string Password
        {
            get { return (DecryptPassword(Password_Encrypted)); }
        }

        // Method to compute hash for plainText
        public static string ComputeHash(string plainText)
        {
            // Convert plain text into a byte array.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(PASS_KEY);
            // The hash input is the text's UTF-8 bytes followed by the secret's bytes, so "ab"
            // gives 2 + k bytes, where k is the secret's byte length.
            byte[] plainText2Bytes = Encoding.UTF8.GetBytes(plainText);
            byte[] plainText2BytesWithKey = new byte[plainText2Bytes.Length + plainTextBytes.Length];
            for (int i = 0; i < plainText2Bytes.Length; i++)
            {
                plainText2BytesWithKey[i] = plainText2Bytes[i];
            }
            for (int i = 0; i < plainTextBytes.Length; i++)
            {
                plainText2BytesWithKey[plainText2Bytes.Length + i] = plainTextBytes[i];
            }

            // SHA-256 always yields 32 bytes, so the Base64 result decodes to 32 + k bytes: the
            // digest first, then the secret's bytes copied unchanged.
            HashAlgorithm hash = new SHA256Managed();

            // Compute hash value of our plain text with appended salt.
            byte[] hashBytes = hash.ComputeHash(plainText2BytesWithKey);

            // Create array which will hold hash and original salt bytes.
            byte[] hashWithKeyBytes = new byte[hashBytes.Length + plainTextBytes.Length];

            // Copy hash bytes into resulting array.
            for (int i = 0; i < hashBytes.Length; i++)
                hashWithKeyBytes[i] = hashBytes[i];

            // Copy salt bytes (if any) into resulting array.
            for (int i = 0; i < plainTextBytes.Length; i++)
                hashWithKeyBytes[hashBytes.Length + i] = plainTextBytes[i];

            // Convert result into a base64-encoded string.
            string hashValue = Convert.ToBase64String(hashWithKeyBytes);

            // Return the result.
            return hashValue;
        } // end method ComputeHash

        public static string EncryptPassword(string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Key material is derived from the fixed secret, used as both password and salt, with
            // SHA-1 and 2 iterations. DecryptPassword must repeat exactly these arguments.
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(PASS_KEY, Encoding.UTF8.GetBytes(PASS_KEY), "SHA1", 2);

            RijndaelManaged aesEncryption = new RijndaelManaged();
            // The first 32 derived bytes become the 256-bit key and the next 16 the IV, so the
            // GetBytes calls must stay in this order here and in DecryptPassword. RijndaelManaged
            // defaults to a 128-bit block, CBC mode and PKCS7 padding.
            CryptoStream cryptoStream = new CryptoStream(ms, aesEncryption.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)), CryptoStreamMode.Write);

            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Closing flushes the final padded block into ms, and ToArray still works on the
            // closed MemoryStream. Padding always adds 1 to 16 bytes, so a 5-byte password becomes
            // 16 bytes (24 Base64 characters) and a 16-byte one becomes 32.
            cryptoStream.Close();

            return (Convert.ToBase64String(ms.ToArray()));
        } // end method EncryptPassword


        public static string DecryptPassword(string encrytText)
        {
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            byte[] encrytTextBytes = Convert.FromBase64String(encrytText);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(encrytTextBytes);
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(PASS_KEY, Encoding.UTF8.GetBytes(PASS_KEY), "SHA1", 2);

            RijndaelManaged aesEncryption = new RijndaelManaged();
            // Same derivation and GetBytes order as EncryptPassword, which reproduces the key and
            // IV. A wrong key or corrupt ciphertext generally shows up as a CryptographicException
            // when padding is removed.
            CryptoStream cryptoStream = new CryptoStream(ms, aesEncryption.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16)), CryptoStreamMode.Read);

            // Ciphertext is always longer than its plaintext because of padding, so a buffer of
            // the ciphertext's length is large enough.
            byte[] plainTextBytes = new byte[encrytTextBytes.Length];
            int DecryptedCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.Close();
            ms.Close();

            // Only the count returned by Read is decoded, so unused buffer bytes do not become
            // trailing characters.
            return (Encoding.UTF8.GetString(plainTextBytes, 0, DecryptedCount));
        } // end method DecryptPassword



        /// <summary>Prompts user to enter UserName and Password</summary>
        public static bool ShowLogin(IWin32Window owner, string application, out string userName)
        {
            // Assigned first so the out parameter is set on every path; it stays null unless the
            // dialog returns OK.
            userName = null;
            ILegacyWebService wsdl = ServiceClientProxies.ServiceClientProxy.GetLegacyWebServiceClient();
            // Looks up users tied to this computer using the saved user name and the decrypted
            // Password value. The client is obtained without an explicit timeout.
            List<UserNameAndBusinessName> users = wsdl.GetUsersUsingComputerName(AccountInfo.UserName, AccountInfo.Password);
            List<KeyValuePair<string, string>> kp = null;
            // A null reply reaches LoginWindow as null. Otherwise each entry becomes a user name
            // paired with its business name, keeping order and duplicates.
            if (users != null)
            {
                kp = new List<KeyValuePair<string, string>>();
                foreach (UserNameAndBusinessName user in users)
                    kp.Add(new KeyValuePair<string, string>(user.username, user.business_name));
            }
            LoginWindow lw = new LoginWindow(application, kp);
            var dr = lw.ShowDialog(owner);
            // Only OK counts as a login. The window's UserName is read before the window is
            // disposed, and it is disposed on both branches.
            if (dr == DialogResult.OK)
            {
                userName = lw.UserName;
                lw.Dispose();
                return (true);
            }
            else
            {
                lw.Dispose();
                return (false);
            }
        }

        public static bool ValidateWithSubscriptionInfo()
        {
            // True when the lookup returns any object, even one whose lists are empty. All four
            // overloads reduce to the four-argument GetSubscriptionInfo.
            return (GetSubscriptionInfo() != null);
        }

        public static bool ValidateWithSubscriptionInfo(TimeSpan wsTimeout)
        {
            return (GetSubscriptionInfo(wsTimeout) != null);
        }

        public static bool ValidateWithSubscriptionInfo(string userName, string password_encrypted)
        {
            return (GetSubscriptionInfo(userName, password_encrypted) != null);
        }

        public static bool ValidateWithSubscriptionInfo(string userName, string password_encrypted, TimeSpan wsTimeout)
        {
            return (GetSubscriptionInfo(userName, password_encrypted, wsTimeout) != null);
        }


        /// <summary>
        /// Deprecated in favor of ValidateWithSubscriptionInfo,
        /// which gets subscription info as well as validation status.
        /// </summary>
        [Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
        public static bool Validate()
        {
            // Passes the saved user name and the decrypted Password into the parameter named
            // password_encrypted.
            return (Validate(AccountInfo.UserName, AccountInfo.Password));
        }
        /// <summary>
        /// Deprecated in favor of ValidateWithSubscriptionInfo,
        /// which gets subscription info as well as validation status.
        /// </summary>
        [Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
        public static bool Validate(TimeSpan wsTimeout)
        {
            return (Validate(AccountInfo.UserName, AccountInfo.Password, wsTimeout));
        }
        /// <summary>
        /// Deprecated in favor of ValidateWithSubscriptionInfo,
        /// which gets subscription info as well as validation status.
        /// </summary>
        [Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
        public static bool Validate(string userName, string password_encrypted)
        {
            // Uses a default web-service timeout of 5 seconds.
            return (Validate(userName, password_encrypted, TimeSpan.FromSeconds(5)));
        }

        /// <summary>
        /// Deprecated in favor of ValidateWithSubscriptionInfo,
        /// which gets subscription info as well as validation status.
        /// </summary>
        [Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
        public static bool Validate(string userName, string password_encrypted, TimeSpan wsTimeout)
        {
            ILegacyWebService wsdl = ServiceClientProxies.ServiceClientProxy.GetLegacyWebServiceClient(wsTimeout);
            // Returns the service's answer directly; exceptions from the call are not caught.
            bool results = wsdl.ValidateComputerNameWithUsernameAndPasswords(userName, password_encrypted);
            return (results);
        }

        /// <summary>
        /// Plain data copied from the service's own SubscriptionInfo type. The constructor sets up
        /// empty lists, so callers can add to them without null checks.
        /// </summary>
        public class SubscriptionInfo
        {
            public string service;
            public string accountType;

            public List<string> activeSubscriptions;
            public List<string> activeTrials;
            public List<string> groups;

            public SubscriptionInfo()
            {
                activeSubscriptions = new List<string>();
                activeTrials = new List<string>();
                groups = new List<string>();
            }

            public List<string> allSubscriptions
            {
                get
                {
                    // Builds a new list on each call, active subscriptions first and then trials,
                    // so ["A"] and ["B"] give ["A","B"]. Duplicates are kept, and changing the
                    // returned list does not affect the fields.
                    List<string> result = activeSubscriptions.ToList();
                    result.AddRange(activeTrials);
                    return (result);
                }
            }
        }

        /// <summary>
        /// Local copy of one entry from the service's bmcs list, holding its ID and status strings.
        /// </summary>
        public class BMCInfo
        {
            public string BMC_ID;
            public string status;
        }

        /// <summary>
        /// Local copy of the service's account options; bmcs starts empty and GetAccountOptions
        /// fills it.
        /// </summary>
        public class AccountOptions
        {
            public List<BMCInfo> bmcs;
            public bool AllowBMCAuthorizationOverride;
            public bool AllowVNCForever;
            public bool BlockAllVNC;
            public AccountOptions()
            {
                bmcs = new List<BMCInfo>();
            }
        }

        /// <summary>
        /// Uses the saved user name and the decrypted Password.
        /// </summary>
        public static SubscriptionInfo GetSubscriptionInfo()
        {
            return (GetSubscriptionInfo(AccountInfo.UserName, AccountInfo.Password));
        }

        public static SubscriptionInfo GetSubscriptionInfo(TimeSpan wsTimeout)
        {
            return (GetSubscriptionInfo(AccountInfo.UserName, AccountInfo.Password, wsTimeout));
        }

        public static SubscriptionInfo GetSubscriptionInfo(string userName, string password_encrypted)
        {
            // Uses a default timeout of 5 seconds, the same as Validate.
            return (GetSubscriptionInfo(userName, password_encrypted, TimeSpan.FromSeconds(5)));
        }

        public static SubscriptionInfo GetSubscriptionInfo(string userName, string password_encrypted, TimeSpan wsTimeout)
        {
            ILegacyWebService wsdl = ServiceClientProxies.ServiceClientProxy.GetLegacyWebServiceClient(wsTimeout);
            LegacyWebService.SubscriptionInfo results = wsdl.GetSubscriptions(userName, password_encrypted);
            // A null reply means no subscription info, and the method returns null as well.
            if (results == null)
                return (null);

            SubscriptionInfo subscriptionInfo = new SubscriptionInfo();
            // The reply's three lists must be non-null, because AddRange throws
            // ArgumentNullException on null. Their items are copied, so later changes to the reply
            // do not reach the result.
            subscriptionInfo.activeSubscriptions.AddRange(results.activeSubscriptions);
            subscriptionInfo.activeTrials.AddRange(results.activeTrials);
            subscriptionInfo.groups.AddRange(results.groups);

            subscriptionInfo.service = results.service;
            subscriptionInfo.accountType = results.accountType;
            return (subscriptionInfo);
        }

        public static AccountOptions GetAccountOptions()
        {
            // Unlike the subscription calls, this obtains the client with no explicit timeout. It
            // sends the saved name and the decrypted Password.
            ILegacyWebService wsdl = ServiceClientProxies.ServiceClientProxy.GetLegacyWebServiceClient();
            LegacyWebService.AccountOptions results = wsdl.GetAccountOptions(AccountInfo.UserName, AccountInfo.Password);
            if (results == null)
                return (null);

            AccountOptions ao = new AccountOptions();
            ao.AllowBMCAuthorizationOverride = results.AllowBMCAuthorizationOverride;
            ao.AllowVNCForever = results.AllowVNCForever;
            ao.BlockAllVNC = results.BlockAllVNC;
            // The reply's bmcs must be non-null. Each entry is copied into a new local BMCInfo,
            // keeping the same order.
            foreach (LegacyWebService.BMCInfo bmc in results.bmcs)
            {
                var b = new BMCInfo { BMC_ID = bmc.BMC_ID, status = bmc.status };
                ao.bmcs.Add(b);
            }

            return (ao);
        }


        public static Guid? GetAccountID()
        {
            // The service is asked only when GetWSLicensingClient returns true. Otherwise, and on
            // any exception from the call, the result is null.
            if (ServiceClientProxies.ServiceClientProxy.GetWSLicensingClient())
            {
                try
                {
                    SharedWebService.ISharedService wsdl = ServiceClientProxies.ServiceClientProxy.GetSharedServiceClient();
                    Guid? result = wsdl.GetAccountIDUsingUserNameAndEncryptedPassword(AccountInfo.UserName, AccountInfo.Password);
                    return (result);
                }
                catch (Exception)
                { }
            }
            return (null);
        }

        /// <summary>
        /// Attempts to update the saved account info automatically, with a default timeout of 5 seconds.
        /// If the user name has not been saved yet, it is looked up using the account ID.
        /// </summary>
        public static bool TryAutoUpdate()
        {
            // Fixes the web-service timeout at 5 seconds.
            return (TryAutoUpdate(TimeSpan.FromSeconds(5)));
        }

        /// <summary>
        /// Attempts to update the saved account info automatically.
        /// If the user name has not been saved yet, it is looked up using the account ID.
        /// </summary>
        public static bool TryAutoUpdate(TimeSpan wsTimeout)
        {
            // If this check does not pass, the method returns false at once and touches no
            // registry value.
            if (ServiceClientProxies.ServiceClientProxy.GetWSLicensingClient())
            {
                try
                {
                    // HasPassword decrypts the saved value, so a corrupt password throws here. The
                    // catch below logs it, and the user-name step still runs.
                    if (HasPassword)
                    {
                        // queryWebService
                        RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
                        // Reads the ciphertext from the local-machine hive only, not the
                        // current-user hive that Password tries first. A missing hive or subkey is
                        // raised as an exception so the catch logs it.
                        if (baseKey == null)
                            throw (new NullReferenceException("Registry Key \"pw\" doesn't exist?"));

                        RegistryKey key = baseKey.OpenSubKey(ACCOUNT_INFO_KEY);
                        if (key == null)
                            throw (new NullReferenceException("Registry Key \"pw\" doesn't exist?"));

                        object o = key.GetValue("pw");
                        // A missing "pw" value leaves textSend null, and it is sent as null.
                        string textSend = (string)o;
                        ILegacyWebService wsdl = ServiceClientProxies.ServiceClientProxy.GetLegacyWebServiceClient(wsTimeout);
                        // The reply must be text that DecryptPassword accepts, so it depends on
                        // the same secret and key derivation.
                        var secretString = wsdl.GetPasswordEncryptedUsernames(AccountInfo.UserName, textSend);
                        var textRead = AccountInfo.DecryptPassword(secretString);

                        // Saves the decrypted reply through Password_RawText, which re-encrypts it
                        // and writes it to both hives.
                        AccountInfo.Password_RawText = textRead;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is written to an error file and the method continues with the
                    // user-name step.
                    DirectoryInfo.ServiceHelper.SaveToErrorFile("BMDCErrors", "TryAutoUpdate() - Start - ex = " + (ex.Message ?? "No Message"));
                }
                try
                {
                    // Runs independently of the password step. When no user name is saved, it
                    // resolves the account ID first and passes it by reference to
                    // GetAccountUserName, then stores the returned name.
                    if (HasUserName == false)
                    {
                        Guid? aID = AccountInfoLibrary.AccountInfo.GetAccountID();
                        AccountInfoLibrary.AccountInfo.UserName = ServiceClientProxies.ServiceClientProxy.GetAccountUserName(ref aID);
                    }
                }
                catch (Exception ex)
                {
                    // Logged with a different label from the password step so that the two
                    // failures can be told apart.
                    DirectoryInfo.ServiceHelper.SaveToErrorFile("BMDCErrors", "TryAutoUpdate() - Finish - ex = " + (ex.Message ?? "No Message"));
                }
                // Re-reads all three values from the registry, so the result reflects what was
                // actually saved.
                return (HasCompleteInfo);
            }
            else
            {
                return (false);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using LegacyWebService;

namespace AccountInfoLibrary
{
    public static class AccountInfo
    {
        #region properties - registry subscription info

        #region constants
        const string REGISTRY_PATH = @"SOFTWARE\Contoso Display\Account Info";
        const string KEY = "REPLACE_WITH_KEY";
        #endregion

        /// <summary>
        /// Determines whether this is already set. Always succeeds.
        /// </summary>
        /// <value><c>true</c> if this instance has account ID; otherwise, <c>false</c>.</value>
        public static bool HasAccountID { get { return AccountID != Guid.Empty; } }

        /// <summary>
        /// Determines whether this is already set. Always succeeds.
        /// </summary>
        /// <value><c>true</c> if this instance has password; otherwise, <c>false</c>.</value>
        public static bool HasPassword { get { return Password != null && Password.Length != 0; } }

        /// <summary>
        /// Determines whether this is already set. Always succeeds.
        /// </summary>
        /// <value><c>true</c> if this instance has user name; otherwise, <c>false</c>.</value>
        public static bool HasUserName
        {
            get
            {
                string str = UserName;
                if (str.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).Length > 1) { return true; }
                return str != null && str.Length > 0;
            }
        }

        /// <summary>
        /// Determines whether account ID, user name and password are all set. Returns false on any exception.
        /// </summary>
        /// <value><c>true</c> if the account info is complete; otherwise, <c>false</c>.</value>
        public static bool HasCompleteInfo
        {
            get
            {
                try
                {
                    return HasAccountID && HasUserName && !string.IsNullOrEmpty(Password_RawText) && !string.IsNullOrEmpty(Password_Encrypted);
                }
                catch
                {
                    return false;
                }
            }
        }

		/// <summary>
		/// Prompts for account info.
		/// </summary>
		/// <returns><c>true</c> if the dialog was confirmed and the account info is complete.</returns>
		public static bool PromptForInfo(IWin32Window owner = null)
		{
			AccountInfoForm form = new AccountInfoForm(false);
			DialogResult res = form.ShowDialog(owner);
			form.Dispose();
			if (HasCompleteInfo)
			{
				return res == DialogResult.OK;
			}
			return false;
		}

		/// <summary>
		/// Prompts for account info.
		/// </summary>
		public static void PromptForInfo()
        {
            AccountInfoForm form = new AccountInfoForm(false);
            form.ShowDialog();
            form.Dispose();
        }

		/// <summary>
		/// Gets or sets the account ID.
		/// </summary>
		/// <value>The account ID.</value>
		public static Guid AccountID
        {
            get
            {
                try
                {
					object info = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH).GetValue(Encryption.DecryptPassword("MgMJhbMryyz1c+Kck0VkG"));
					if (info == null) { return Guid.Empty; }
                    return new Guid(info.ToString());
                }
                catch
                {
                    return Guid.Empty;
                }
            }
            set
            {
                try
                {
					Registry.CurrentUser.CreateSubKey(REGISTRY_PATH).SetValue(Encryption.DecryptPassword("MgMJhbMryyz1c+Kck0VkG"), value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets the user name stored in the registry.
        /// </summary>
        /// <value>The name of the user.</value>
        public static string UserName
        {
            get
            {
                try
                {
					return Registry.CurrentUser.OpenSubKey(REGISTRY_PATH).GetValue(Encryption.DecryptPassword("UzsRlGMrX6LvVjvpFuZXL")).ToString();
                }
                catch (NullReferenceException)
                {
					RegistryKey parent = Registry.LocalMachine;
                    if (parent == null)
                    {
                        return "";
                    }
                    RegistryKey key = parent.OpenSubKey(REGISTRY_PATH);
                    if (key == null)
                    {
                        return "";
                    }
					object un = key.GetValue(Encryption.DecryptPassword("UzsRlGMrX6LvVjvpFuZXL"));
                    if (un == null)
                    {
                        return "";
                    }
                    return un.ToString();
                }
            }
            set
            {
                try
                {
                    Registry.CurrentUser.CreateSubKey(REGISTRY_PATH).SetValue(Encryption.DecryptPassword("UzsRlGMrX6LvVjvpFuZXL"), value);
					Registry.LocalMachine.CreateSubKey(REGISTRY_PATH).SetValue(Encryption.DecryptPassword("UzsRlGMrX6LvVjvpFuZXL"), value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets the decrypted account password stored in the registry.
        /// </summary>
        /// <value>The password.</value>
        public static string Password_RawText
        {
            get
            {
                try
                {
					return DecryptPassword(Registry.CurrentUser.OpenSubKey(REGISTRY_PATH).GetValue(Encryption.DecryptPassword("MM1irtQgosCyRth/tQTDv83ahCgx")).ToString());
                }
                catch (NullReferenceException)
                {
					RegistryKey parent = Registry.LocalMachine;
                    if (parent == null)
                    {
                        return "";
                    }
                    RegistryKey key = parent.OpenSubKey(REGISTRY_PATH);
                    if (key == null)
                    {
                        return "";
                    }
					object pw = key.GetValue(Encryption.DecryptPassword("pzTS4QWQEF7GjSN2Lz+5FHB5+M=="));
                    if (pw == null)
                    {
                        return "";
                    }
					return DecryptPassword(pw.ToString());
                }
            }
            set
            {
                try
                {
					Registry.CurrentUser.CreateSubKey(REGISTRY_PATH).SetValue(Encryption.DecryptPassword("MM1irtQgosCyRth/tQTDv83ahCgx"), EncryptPassword(value));
					Registry.LocalMachine.CreateSubKey(REGISTRY_PATH).SetValue(Encryption.DecryptPassword("pzTS4QWQEF7GjSN2Lz+5FHB5+M=="), EncryptPassword(value));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gets the account password stored in the registry. Does not decrypt.
        /// </summary>
        /// <value>The password.</value>
        public static string Password_Encrypted
        {
            get
            {
                try
                {
					return Registry.CurrentUser.OpenSubKey(REGISTRY_PATH).GetValue(Encryption.DecryptPassword("MM1irtQgosCyRth/tQTDv83ahCgx")).ToString();
                }
                catch (NullReferenceException)
                {
					RegistryKey parent = Registry.LocalMachine;
                    if (parent == null)
                    {
                        return "";
                    }
                    RegistryKey key = parent.OpenSubKey(REGISTRY_PATH);
                    if (key == null)
                    {
                        return "";
                    }
					object pw = key.GetValue(Encryption.DecryptPassword("pzTS4QWQEF7GjSN2Lz+5FHB5+M=="));
                    if (pw == null)
                    {
                        return "";
                    }
                    return pw.ToString();
                }
            }
        }

		/// <summary>
		/// Gets the decrypted password from the registry.
		/// </summary>
		/// <value>The password.</value>
		public static string Password
        {
			get{
				return Encryption.Decrypt(Password_Encrypted);
            }
        }
        #endregion

        #region methods - validation
        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <returns>The hash.</returns>
        /// <param name="plainText">Plain text to hash.</param>
		public static string ComputeHash(string plainText)
        {
            byte[] saltBytes = Encoding.ASCII.GetBytes(Encryption.DecryptPassword("IJY1IMSkxWi9dTWgbsXazut9Z6zsbx5q4iqSfAudThn"));
            byte[] plainTextBytes = Encoding.ASCII.GetBytes(plainText);
            byte[] plainTextWithSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];
            for (int i = 0; i < plainTextBytes.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainTextBytes[i];
            }
            for (int i = 0; i < saltBytes.Length; i++)
            {
                plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];
            }

            byte[] hash = new SHA256Managed().ComputeHash(plainTextWithSaltBytes);
            byte[] hashWithSaltBytes = new byte[hash.Length + saltBytes.Length];
            for (int i = 0; i < hash.Length; i++)
            {
                hashWithSaltBytes[i] = hash[i];
            }
            for (int i = 0; i < saltBytes.Length; i++)
            {
                hashWithSaltBytes[hash.Length + i] = saltBytes[i];
            }

            return Convert.ToBase64String(hashWithSaltBytes);
        }
        /// <summary>
        /// Encrypts the password.
        /// </summary>
        /// <returns>The encrypted password.</returns>
        /// <param name="plainText">Plain String.</param>
		public static string EncryptPassword(string plainText)
        {
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            MemoryStream memoryStream = new MemoryStream();
            PasswordDeriveBytes DerivedPassword = new PasswordDeriveBytes(Encryption.DecryptPassword("IJY1IMSkxWi9dTWgbsXazut9Z6zsbx5q4iqSfAudThn"), Encoding.UTF8.GetBytes(Encryption.DecryptPassword("IJY1IMSkxWi9dTWgbsXazut9Z6zsbx5q4iqSfAudThn")), Encryption.DecryptPassword("SHA1"), 2);
            Rijndael provider = Rijndael.Create();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, provider.CreateEncryptor(DerivedPassword.GetBytes(32), DerivedPassword.GetBytes(16)), CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.Close();

            return Convert.ToBase64String(memoryStream.ToArray());
        }
        /// <summary>
        /// Decrypts the password.
        /// </summary>
        /// <returns>The password.</returns>
        /// <param name="encrytText">Encrypted String.</param>
		public static string DecryptPassword(string encrytText)
        {
            byte[] encrytTextBytes = Convert.FromBase64String(encrytText);
            MemoryStream memoryStream = new MemoryStream(encrytTextBytes);
            PasswordDeriveBytes DerivedPassword = new PasswordDeriveBytes(Encryption.DecryptPassword("IJY1IMSkxWi9dTWgbsXazut9Z6zsbx5q4iqSfAudThn"), Encoding.UTF8.GetBytes(Encryption.DecryptPassword("IJY1IMSkxWi9dTWgbsXazut9Z6zsbx5q4iqSfAudThn")), Encryption.DecryptPassword("SHA1"), 2);
            Rijndael provider = Rijndael.Create();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, provider.CreateDecryptor(DerivedPassword.GetBytes(32), DerivedPassword.GetBytes(16)), CryptoStreamMode.Read);
            byte[] plainTextBytes = new byte[encrytTextBytes.Length];
            int count = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.Close();
            memoryStream.Close();

			return Encoding.UTF8.GetString(plainTextBytes, 0, count);
        }

        /// <summary>
        /// Shows the login prompt with the list of staff users.
        /// </summary>
        /// <returns><c>true</c>, if the login was confirmed, <c>false</c> otherwise.</returns>
        /// <param name="owner">The parent for the form.</param>
        /// <param name="application">Application.</param>
        /// <param name="userName">The username output variable.</param>
		public static bool ShowLogin(IWin32Window owner, string application, out string userName)
		{
			userName = null;
			List<LegacyWebService.UserNameAndBusinessName> allUsers = LegacyWebFunctions.GetAllUsers(LegacyWebFunctions.DefaultTimeout, UserName, Password);
			List<KeyValuePair<string, string>> userNamesAndBusinessNames = null;
			if (allUsers != null)
			{
				userNamesAndBusinessNames = new List<KeyValuePair<string, string>>();
				foreach (LegacyWebService.UserNameAndBusinessName user in allUsers)
				{
					userNamesAndBusinessNames.Add(new KeyValuePair<string, string>(user.username, user.business_name));
				}
			}
			LoginWindow login = new LoginWindow(application, userNamesAndBusinessNames);
			DialogResult result = login.ShowDialog(owner);
			if (result == DialogResult.OK)
			{
				userName = login.UserName;
				login.Dispose();
				return true;
			}
			login.Dispose();
			return false;
		}

        /// <summary>
        /// Returns true if the current user is one of the staff users.
        /// </summary>
        /// <value>If staff.</value>
        public static bool IsActiveStaff
        {
            get
            {
                List<LegacyWebService.UserNameAndBusinessName> allUsers = LegacyWebFunctions.GetAllUsers(LegacyWebFunctions.DefaultTimeout, UserName, Password);
                if (allUsers != null)
                {
                    return allUsers.Any(b => b.username == UserName);
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the staff image URL for the current account. No webservice calls are made.
        /// </summary>
        /// <returns>The staff image URL.</returns>
        public static string GetStaffImageURL()
        {
            return string.Format(Encryption.DecryptPassword("CVOZNzBAXhkZLmBzSIgVrDWO9GGhOVW3PNeeDCpD/7L="), AccountID.ToString());
        }

        public static bool IsHeadlessHardware
        {
            get
            {
                try
                {
                    RegistryKey parent = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    if (parent == null) { return false; }
                    RegistryKey lifeCycleController = parent.OpenSubKey(Encryption.DecryptPassword("yOnFYeGlrlHVsOg4WbBytYTGnSBRUYOxTt4jjqYo+DV79fAdEeNjHQ=="));
                    return lifeCycleController != null;
                }
                catch
                {
                    return false;
                }
            }
        }


        public static TimeZoneInfo CustomerTimeZone
        {
            get
            {
                try
                {
                    if (IsHeadlessHardware)
                    {
						return TimeZoneInfo.FindSystemTimeZoneById(RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey(REGISTRY_PATH).GetValue(Encryption.DecryptPassword("5QSWVxClRdWO2MUFsoiPZE8rsLT0/RadGF94QeS1Smf=")).ToString());
                    }
                    return TimeZoneInfo.Local;
                }
                catch
                {
                    return TimeZoneInfo.Local;
                }
            }
        }

        /// <summary>
        /// Validates the current account info against the ws and returns true.
        /// </summary>
        /// <returns></returns>
        public static bool ValidateWithSubscriptionInfo()
        {
            return GetSubscriptionInfo() != null;
        }

        /// <summary>
        /// Validates the current account info against the ws and returns true.
        /// </summary>
        /// <returns></returns>
        public static bool ValidateWithSubscriptionInfo(TimeSpan wsTimeout)
        {
            return GetSubscriptionInfo(wsTimeout) != null;
        }

		/// <summary>
        /// Validates the current account info against the ws and returns true.
        /// </summary>
        /// <param name="userName">The bmlogin_name.</param>
        /// <param name="password_encrypted">The bmlogin_pass for the bmlogin_name. Must already be encrypted.</param>
		public static bool ValidateWithSubscriptionInfo(string userName, string password_encrypted)
		{
			return GetSubscriptionInfo(userName, password_encrypted) != null;
		}

		/// <summary>
        /// Validates the current account info against the ws and returns true.
        /// </summary>
        /// <param name="userName">The bmlogin_name.</param>
        /// <param name="password_encrypted">The bmlogin_pass for the bmlogin_name. Must already be encrypted.</param>
        /// <param name="wsTimeout">How long to wait for a response.</param>
		public static bool ValidateWithSubscriptionInfo(string userName, string password_encrypted, TimeSpan wsTimeout)
		{
			return GetSubscriptionInfo(userName, password_encrypted, wsTimeout) != null;
		}
        #endregion

		#region methods - subscription info

		/// <summary>
		/// Validates with the web service's default timeout.
		/// </summary>
		/// <returns><c>true</c>, if subscription was validated, <c>false</c> otherwise.</returns>
		[Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
		public static bool Validate()
		{
			return LegacyWebFunctions.Validate(UserName, Password);
		}

		/// <summary>
		/// Validates with a timeout of wsTimeout.
		/// </summary>
		/// <returns><c>true</c>, if subscription was validated, <c>false</c> otherwise.</returns>
		/// <param name="wsTimeout">The webservice timeout for the validation.</param>
		[Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
		public static bool Validate(TimeSpan wsTimeout)
		{
			return Validate(UserName, Password, wsTimeout);
		}

		/// <summary>
		/// Validates with a timeout of 15 seconds.
		/// </summary>
		/// <returns><c>true</c>, if subscription was validated, <c>false</c> otherwise.</returns>
		[Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
		public static bool Validate(string userName, string password_encrypted)
		{
			return Validate(userName, password_encrypted, TimeSpan.FromSeconds(15));
		}

		/// <summary>
		/// Validates with a timeout of wsTimeout.
		/// </summary>
		/// <returns><c>true</c>, if subscription was validated, <c>false</c> otherwise.</returns>
		/// <param name="wsTimeout">The webservice timeout for the validation.</param>
		[Obsolete("This method is deprecated in favor of the more valuable ValidateWithSubscriptionInfo which gets subscription info and calls Validate internally.")]
		public static bool Validate(string userName, string password_encrypted, TimeSpan wsTimeout)
		{
			return LegacyWebFunctions.Validate((int)wsTimeout.TotalMilliseconds, userName, password_encrypted);
		}

		/// <summary>
		/// Gets the subscription info.
		/// </summary>
		/// <returns>The subscription info.</returns>
		public static SubscriptionInfo GetSubscriptionInfo()
        {
            return GetSubscriptionInfo(UserName, Password);
        }

        /// <summary>
        /// Gets the subscription info.
        /// </summary>
        public static SubscriptionInfo GetSubscriptionInfo(TimeSpan wsTimeout)
        {
            return GetSubscriptionInfo(UserName, Password, wsTimeout);
        }

        /// <summary>
        /// Gets the subscription info.
        /// </summary>
        public static SubscriptionInfo GetSubscriptionInfo(string userName, string password_encrypted)
        {
            return GetSubscriptionInfo(userName, password_encrypted, TimeSpan.FromSeconds(15));
        }

        /// <summary>
        /// Gets the subscription info.
        /// </summary>
        /// <returns>The subscription info.</returns>
        public static SubscriptionInfo GetSubscriptionInfo(string userName, string password_encrypted, TimeSpan wsTimeout)
        {
            SubscriptionInfo info = null;
			LegacyWebService.SubscriptionInfo lwInfo = LegacyWebFunctions.GetSubscriptionInfo((int)wsTimeout.TotalMilliseconds, userName, password_encrypted);
            if (lwInfo == null)
            {
                return info;
            }
            info = new SubscriptionInfo();
			info.activeSubscriptions.AddRange(lwInfo.activeSubscriptions);
			info.activeTrials.AddRange(lwInfo.activeTrials);
			info.groups.AddRange(lwInfo.groups);
            info.service = lwInfo.service;
            info.accountType = lwInfo.accountType;
			return info;
		}

		/// <summary>
		/// Gets the account options.
		/// </summary>
		/// <returns>The account options.</returns>
		public static AccountOptions GetAccountOptions()
        {
            LegacyWebService.AccountOptions lwOptions = LegacyWebFunctions.GetAccountOptions(LegacyWebFunctions.DefaultTimeout, UserName, Password);
            if (lwOptions == null)
            {
                return null;
            }
            AccountOptions options = new AccountOptions();
            options.AllowBMCAuthorizationOverride = lwOptions.AllowBMCAuthorizationOverride;
			options.AllowVNCForever = lwOptions.AllowVNCForever;
			options.BlockAllVNC = lwOptions.BlockAllVNC;
            options.RemoteSupportPolicy = lwOptions.RemoteSupportPolicy;
            options.PlayerReloadTime = lwOptions.PlayerReloadTime;
            foreach (LegacyWebService.BMCInfo lwBmc in lwOptions.bmcs)
            {
                BMCInfo bmc = new BMCInfo();
                bmc.BMC_ID = lwBmc.BMC_ID;
                bmc.status = lwBmc.status;
                options.bmcs.Add(bmc);
            }
            return options;
		}

		/// <summary>
		/// Looks up the account ID at the web service with the stored user name and password.
		/// Returns null when no account ID is stored or the lookup fails.
		/// </summary>
		/// <returns>The account ID.</returns>
		public static Guid? GetAccountID()
        {
            if (HasAccountID)
            {
                try
                {
                    return LegacyWebFunctions.GetAccountID(LegacyWebFunctions.DefaultTimeout, UserName, Password);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to check for the latest deploy.
        /// </summary>
        /// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
        public static bool TryAutoUpdate()
        {
            return TryAutoUpdate(TimeSpan.FromSeconds(15));
        }
        
        /// <summary>
        /// Tries to check for the latest deploy.
        /// </summary>
        /// <param name="wsTimeout">The web service timeout.</param>
        /// <returns><c>true</c> if the account info is complete afterwards, <c>false</c> otherwise.</returns>
        public static bool TryAutoUpdate(TimeSpan wsTimeout)
        {
            if (HasAccountID)
            {
                try
                {
                    if (!string.IsNullOrEmpty(Password_Encrypted))
                    {
                        RegistryKey parent = Registry.CurrentUser;
                        if (parent == null)
                        {
                            throw new Exception();
                        }
                        RegistryKey key = parent.OpenSubKey(REGISTRY_PATH);
                        if (key == null)
                        {
                            throw new Exception();
                        }
						string pw = key.GetValue(Encryption.DecryptPassword("MM1irtQgosCyRth/tQTDv83ahCgx")).ToString();
                        Console.WriteLine(DecryptPassword(LegacyWebFunctions.GetLatestVersion((int)wsTimeout.TotalMilliseconds, UserName, pw)));
                    }
                }
                catch (Exception ex)
                {
					Debug.WriteLine(Encryption.DecryptPassword("5Noy/Otl6QRFQVRE25UMAXiSSQQk0wWt+Np3vvQBNQI=") + ex.ToString());
                }
                try
                {
                    if (!HasUserName)
                    {
                        Guid? accountID = LegacyWebFunctions.GetAccountID();
                        Logger.LogAccountBasedOnMac(accountID.Value);
                    }
                }
                catch (Exception ex)
                {
					Debug.WriteLine(Encryption.DecryptPassword("5Nts/Hrh1OAXMXIA58ATOByjrKmNjS7/avqYossutcP=") + ex.Message);
                }
                return HasCompleteInfo;
            }
            return false;
        }
        #endregion

        #region data classes
        public class SubscriptionInfo
        {
            public List<string> activeSubscriptions;
            public List<string> activeTrials;
            public List<string> groups;
            public string service;
            public string accountType;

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
                    List<string> all = new List<string>(activeSubscriptions);
                    all.AddRange(activeTrials);
                    return all;
                }
            }
        }

        public class BMCInfo
        {
            public string BMC_ID;
            public string status;
        }

        public class AccountOptions
        {
            public List<BMCInfo> bmcs;
            public bool AllowBMCAuthorizationOverride;
            public bool AllowVNCForever;
            public bool BlockAllVNC;
            public string RemoteSupportPolicy;
            public TimeSpan PlayerReloadTime;

            public AccountOptions()
            {
                bmcs = new List<BMCInfo>();
            }
        }
        #endregion
    }
}

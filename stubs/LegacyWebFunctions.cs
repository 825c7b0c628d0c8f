// Stand-in for the vendor's licence and subscription web service and its client.
// The real service cannot be had here; as a licence server this stand-in always
// refuses: every call answers false or null. Only the members AccountInfo calls.
using System;
using System.Collections.Generic;

namespace LegacyWebService
{
    public class UserNameAndBusinessName
    {
        public string username;
        public string business_name;
    }

    public class SubscriptionInfo
    {
        public List<string> activeSubscriptions;
        public List<string> activeTrials;
        public List<string> groups;
        public string service;
        public string accountType;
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
    }

    public static class LegacyWebFunctions
    {
        /// <summary>
        /// The web service timeout in milliseconds.
        /// </summary>
        public const int DefaultTimeout = 15000;

        public static List<UserNameAndBusinessName> GetAllUsers(int timeout, string userName, string password)
        {
            return null;
        }

        public static bool Validate(string userName, string password)
        {
            return false;
        }

        public static bool Validate(int timeout, string userName, string password)
        {
            return false;
        }

        public static SubscriptionInfo GetSubscriptionInfo(int timeout, string userName, string password)
        {
            return null;
        }

        public static AccountOptions GetAccountOptions(int timeout, string userName, string password)
        {
            return null;
        }

        public static Guid? GetAccountID()
        {
            return null;
        }

        public static Guid? GetAccountID(int timeout, string userName, string password)
        {
            return null;
        }

        public static string GetLatestVersion(int timeout, string userName, string password)
        {
            return null;
        }
    }
}

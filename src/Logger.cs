using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace AccountInfoLibrary
{
    public static class Logger
    {
        /// <summary>
        /// Logs the account ID with the MAC address of the first network interface that has one.
        /// </summary>
        /// <param name="accountID">The account ID.</param>
        public static void LogAccountBasedOnMac(Guid accountID)
        {
            string mac = NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(m => m.Length > 0);
            Debug.WriteLine("Account " + accountID + " on MAC " + mac);
        }
    }
}

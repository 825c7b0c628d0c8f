/*
 * Runs the account-info API from the command line: with fewer than three arguments it opens the
 * account dialog, otherwise it saves ID, user name and password from args, then prints the stored
 * values and check results.
 */
using System;
using AccountInfoLibrary;

class Program
{
    /// <summary>
    /// The Windows Forms dialogs opened below need a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("PromptForInfo: " + AccountInfo.PromptForInfo(null));
        }
        else
        {
            // new Guid throws FormatException on a non-GUID first argument, before anything is
            // saved.
            AccountInfo.AccountID = new Guid(args[0]);
            AccountInfo.UserName = args[1];
            AccountInfo.Password_RawText = args[2];
        }
        Console.WriteLine("AccountID: " + AccountInfo.AccountID);
        Console.WriteLine("UserName: " + AccountInfo.UserName);
        Console.WriteLine("HasCompleteInfo: " + AccountInfo.HasCompleteInfo);
        Console.WriteLine("ValidateWithSubscriptionInfo: " + AccountInfo.ValidateWithSubscriptionInfo());
        string userName;
        Console.WriteLine("ShowLogin: " + AccountInfo.ShowLogin(null, "Example", out userName) + " " + userName);
    }
}

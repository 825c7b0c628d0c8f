/*
 * NUnit tests for AccountInfo's registry-backed storage, hashing, password encryption, headless
 * flag and licence-service calls. The abstract RegistryTest base clears the account-info key under
 * both CurrentUser and LocalMachine before every test, and also the headless subkey in the 32-bit
 * LocalMachine view, so each test starts with nothing saved. SaveCompleteInfo writes a full set of
 * values that many tests build on. Where storage location matters, tests reach into the registry
 * directly.
 */
using System;
using Microsoft.Win32;
using NUnit.Framework;

namespace AccountInfoLibrary.Tests
{
    /// <summary>
    /// Starts every test from an empty registry: the README's test command points
    /// Mono's registry (HOME, MONO_REGISTRY_PATH) at a temporary folder.
    /// </summary>
    public abstract class RegistryTest
    {
        /// <summary>
        /// Both hives are cleared under this path; one test deletes only the CurrentUser copy to
        /// see what LocalMachine still serves.
        /// </summary>
        protected const string RegistryPath = @"SOFTWARE\Contoso Display\Account Info";
        /// <summary>
        /// Used only as a subkey name in the 32-bit LocalMachine view; whether that subkey exists
        /// is what the headless test toggles.
        /// </summary>
        protected const string HeadlessKey = "yOnFYeGlrlHVsOg4WbBytYTGnSBRUYOxTt4jjqYo+DV79fAdEeNjHQ==";
        protected static readonly Guid Id = new Guid("0b0e4a4c-4c7d-4b8a-9d8e-1a2b3c4d5e6f");

        [SetUp]
        public void ClearRegistry()
        {
            // Failing here throws before any deletion runs, so no registry is cleared unless
            // MONO_REGISTRY_PATH is set.
            Assert.That(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), Is.Not.Null, "run the README's test command");
            // Passing false keeps each delete quiet when the key is absent, as it is on a fresh
            // run.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
            Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(HeadlessKey, false);
        }

        protected static void SaveCompleteInfo()
        {
            AccountInfo.AccountID = Id;
            AccountInfo.UserName = "alice";
            AccountInfo.Password_RawText = "secret";
        }
    }

    public class AccountInfoTests : RegistryTest
    {
        [Test]
        public void SavedAccountInfoReadsBack()
        {
            SaveCompleteInfo();
            Assert.That(AccountInfo.AccountID, Is.EqualTo(Id));
            Assert.That(AccountInfo.UserName, Is.EqualTo("alice"));
            Assert.That(AccountInfo.Password_RawText, Is.EqualTo("secret"));
            // The stored form must differ from the raw text, while Password must decrypt it back
            // to the original.
            Assert.That(AccountInfo.Password_Encrypted, Is.Not.EqualTo("secret"));
            Assert.That(AccountInfo.Password, Is.EqualTo("secret"));
            Assert.That(AccountInfo.HasPassword, Is.True);
            Assert.That(AccountInfo.HasCompleteInfo, Is.True);
        }

        [Test]
        public void LocalMachineServesWhenCurrentUserHoldsNothing()
        {
            SaveCompleteInfo();
            // Without a false second argument this delete throws if the key is missing, so it also
            // checks that saving wrote to CurrentUser.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath);
            // After the CurrentUser copy is gone, user name and password still read from
            // LocalMachine, but the account ID does not, so HasAccountID turns false.
            Assert.That(AccountInfo.UserName, Is.EqualTo("alice"));
            Assert.That(AccountInfo.Password_RawText, Is.EqualTo("secret"));
            Assert.That(AccountInfo.Password, Is.EqualTo("secret"));
            Assert.That(AccountInfo.HasAccountID, Is.False);
        }

        [Test]
        public void NothingSavedIsIncomplete()
        {
            // With nothing saved, the user name reads as empty, not null, and the ID reads as
            // Guid.Empty.
            Assert.That(AccountInfo.UserName, Is.Empty);
            Assert.That(AccountInfo.AccountID, Is.EqualTo(Guid.Empty));
            Assert.That(AccountInfo.HasUserName, Is.False);
            Assert.That(AccountInfo.HasCompleteInfo, Is.False);
        }

        [Test]
        public void HashIsStablePerText()
        {
            Assert.That(AccountInfo.ComputeHash("pw"), Is.EqualTo(AccountInfo.ComputeHash("pw")));
            Assert.That(AccountInfo.ComputeHash("pw"), Is.Not.EqualTo(AccountInfo.ComputeHash("pw2")));
        }

        [Test]
        public void PasswordEncryptionRoundTrips()
        {
            string encrypted = AccountInfo.EncryptPassword("pässword");
            Assert.That(encrypted, Is.Not.EqualTo("pässword"));
            Assert.That(AccountInfo.DecryptPassword(encrypted), Is.EqualTo("pässword"));
            // Text that isn't Base64 must throw FormatException rather than return a value.
            Assert.Throws<FormatException>(() => AccountInfo.DecryptPassword("not base64!"));
        }

        [Test]
        public void Md5HashIsLowercaseHex()
        {
            // Compares against the well-known MD5 digest of "abc", which checks both the UTF-8
            // input and the two-digit lowercase hex output.
            Assert.That(Crypto.CreateMd5Hash("abc"), Is.EqualTo("900150983cd24fb0d6963f7d28e17f72"));
        }

        [Test]
        public void StaffImageUrlIsItsFormatAsWritten()
        {
            SaveCompleteInfo();
            Assert.That(AccountInfo.GetStaffImageURL(), Is.EqualTo("CVOZNzBAXhkZLmBzSIgVrDWO9GGhOVW3PNeeDCpD/7L="));
        }

        [Test]
        public void HeadlessHardwareFollowsItsSubkey()
        {
            Assert.That(AccountInfo.IsHeadlessHardware, Is.False);
            // Without the headless subkey, the customer time zone falls back to the machine's
            // local zone.
            Assert.That(AccountInfo.CustomerTimeZone, Is.EqualTo(TimeZoneInfo.Local));
            // Creating the empty subkey is enough to flip IsHeadlessHardware; no values are
            // written under it.
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(HeadlessKey);
            Assert.That(AccountInfo.IsHeadlessHardware, Is.True);
        }

        [Test]
        public void LicenceServiceRefusesStaffSubscriptionOptionsAndAccountID()
        {
            SaveCompleteInfo();
            TimeSpan timeout = TimeSpan.FromSeconds(1);
            // Every overload below reaches the licence service, whose calls answer false or null.
            // So staff, subscription, validation, options and account-ID lookups all fail even
            // with complete info saved.
            Assert.That(AccountInfo.IsActiveStaff, Is.False);
            Assert.That(AccountInfo.GetSubscriptionInfo(), Is.Null);
            Assert.That(AccountInfo.GetSubscriptionInfo(timeout), Is.Null);
            Assert.That(AccountInfo.GetSubscriptionInfo("alice", AccountInfo.Password), Is.Null);
            Assert.That(AccountInfo.GetSubscriptionInfo("alice", AccountInfo.Password, timeout), Is.Null);
            Assert.That(AccountInfo.ValidateWithSubscriptionInfo(), Is.False);
            Assert.That(AccountInfo.ValidateWithSubscriptionInfo(timeout), Is.False);
            Assert.That(AccountInfo.ValidateWithSubscriptionInfo("alice", AccountInfo.Password), Is.False);
            Assert.That(AccountInfo.ValidateWithSubscriptionInfo("alice", AccountInfo.Password, timeout), Is.False);
#pragma warning disable 618
            Assert.That(AccountInfo.Validate(), Is.False);
            Assert.That(AccountInfo.Validate(timeout), Is.False);
            Assert.That(AccountInfo.Validate("alice", AccountInfo.Password), Is.False);
            Assert.That(AccountInfo.Validate("alice", AccountInfo.Password, timeout), Is.False);
#pragma warning restore 618
            Assert.That(AccountInfo.GetAccountOptions(), Is.Null);
            Assert.That(AccountInfo.GetAccountID(), Is.Null);
        }

        [Test]
        public void AutoUpdateNeedsAnAccountIDAndEndsWithCompleteInfo()
        {
            // With nothing saved, auto-update fails and the account-ID lookup gives null.
            Assert.That(AccountInfo.TryAutoUpdate(), Is.False);
            Assert.That(AccountInfo.GetAccountID(), Is.Null);
            SaveCompleteInfo();
            // Once complete info is saved, auto-update succeeds with and without a timeout, even
            // though the service lookups return nothing.
            Assert.That(AccountInfo.TryAutoUpdate(), Is.True);
            Assert.That(AccountInfo.TryAutoUpdate(TimeSpan.FromSeconds(1)), Is.True);
        }
    }
}

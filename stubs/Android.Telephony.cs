// Stand-in for Xamarin.Android's Mono.Android (Android.Telephony, Android.Accounts and the device behind
// them); not the real library. See README.md.
using System.Collections.Generic;
using System.Linq;

namespace Android.Telephony
{
    public enum PhoneType { None = 0, Gsm = 1, Cdma = 2, Sip = 3 }
    public enum NetworkType { Unknown = 0, Gprs = 1, Edge = 2, Umts = 3, Hspa = 10, Lte = 13 }

    /// <summary>
    /// The device's telephony: a program puts in a SIM by setting these; with none they stay empty,
    /// PhoneType None and NetworkType Unknown.
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public static readonly TelephonyManager Device = new TelephonyManager();
        private TelephonyManager() { Line1Number = SimOperatorName = SimCountryIso = SimSerialNumber = DeviceId = string.Empty; }

        public string Line1Number { get; set; }
        public string SimOperatorName { get; set; }
        public PhoneType PhoneType { get; set; }
        public NetworkType NetworkType { get; set; }
        public string SimCountryIso { get; set; }
        public string SimSerialNumber { get; set; }
        public string DeviceId { get; set; }
        public bool IsNetworkRoaming { get; set; }
    }
}

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type) { Name = name; Type = type; }
        public string Name { get; private set; }
        public string Type { get; private set; }
    }

    public class AccountManager : Java.Lang.Object
    {
        private static readonly List<Account> accounts = new List<Account>();

        public bool AddAccountExplicitly(Account account, string password, OS.Bundle userdata)
        {
            lock (accounts)
            {
                if (accounts.Any(a => a.Name == account.Name && a.Type == account.Type)) return false;
                accounts.Add(account);
                return true;
            }
        }

        public Account[] GetAccountsByType(string type)
        {
            lock (accounts) { return accounts.Where(a => a.Type == type).ToArray(); }
        }
    }
}

/*
 * Takes a snapshot of telephony, build and account details when context is set, and serves it
 * through read-only static properties. The values are read once, in the setter, and stay unchanged
 * until context is set again. A null context or a missing telephony service resets every string to
 * empty, IsRoaming to false and the account list to null. Account names are filtered into a
 * private array that GetGooglePlayAccount reads by index.
 */
using System;
using System.Collections.Generic;

namespace Aquarius
{
    using Android.App;
    using Android.OS;
    using Android.Telephony;
    using Android.Accounts;

    public static class AppPhoneInfo
    {
        private static Activity _context;
        private static string[] _accounts;

        /// <summary>
        /// Setter only. Setting it again reruns every query.
        /// </summary>
        public static Activity context
        {
            set
            {
                _context = value;
                if (_context != null)
                {
                    //获取本地电话号码
                    //http://stackoverflow.com/questions/3414952/telephonymanager-getline1number-return-null
                    TelephonyManager telManager = _context.GetSystemService(Android.Content.Context.TelephonyService) as TelephonyManager;
                    if (telManager != null)
                    {
                        // Values from the telephony manager are stored as returned, so they can be
                        // null here, unlike the empty strings of the reset path.
                        LocalPhoneNumber = telManager.Line1Number;

                        //获取固件版本
                        DisplayVersion = Build.Display;

                        //获取运营商
                        SimOperator = telManager.SimOperatorName;

                        //获取手机当前使用网络的制式
                        PhoneType = telManager.PhoneType.ToString().ToUpper().Trim();

                        //获得设备正在使用的网络类型
                        NetworkType = telManager.NetworkType.ToString().ToUpper().Trim();

                        //获取手机所属国家
                        CountryID = string.IsNullOrEmpty(telManager.SimCountryIso) ? string.Empty : telManager.SimCountryIso.ToUpper().Trim();

                        //获取SIM卡的序列号
                        SimID = telManager.SimSerialNumber;

                        //手机IMEI
                        PhoneID = telManager.DeviceId;

                        //是否处于漫游
                        IsRoaming = telManager.IsNetworkRoaming;

                        //获取手机型号
                        PhoneModel = Build.Model;

                        //获取手机品牌
                        PhoneBrand = Build.Brand;

                        //获取手机制造厂商
                        Manufacturer = Build.Manufacturer;

                        // Only account names that contain "@" are kept, trimmed. If the account
                        // service is missing or returns null, the list is null, but the telephony
                        // fields set above stay in place.
                        AccountManager accountManager = _context.GetSystemService(Android.Content.Context.AccountService) as AccountManager;
                        if (accountManager != null)
                        {
                            Account[] Accounts = accountManager.GetAccountsByType("com.google");
                            if (Accounts != null)
                            {
                                List<string> accounts = new List<string>();
                                foreach (Account account in Accounts)
                                {
                                    if (account != null && !string.IsNullOrEmpty(account.Name) && account.Name.Contains("@"))
                                    {
                                        accounts.Add(account.Name.Trim());
                                    }
                                }

                                _accounts = accounts.ToArray();
                                return;
                            }
                        }

                        _accounts = null;
                        return;
                    }
                }

                LocalPhoneNumber = string.Empty;
                DisplayVersion = string.Empty;
                SimOperator = string.Empty;
                PhoneType = string.Empty;
                NetworkType = string.Empty;
                CountryID = string.Empty;
                SimID = string.Empty;
                PhoneID = string.Empty;
                IsRoaming = false;
                PhoneModel = string.Empty;
                PhoneBrand = string.Empty;
                Manufacturer = string.Empty;
                _accounts = null;
            }
        }

        /// <summary>
        /// 获取本地电话号码
        /// </summary>
        public static string LocalPhoneNumber { get; private set; }

        /// <summary>
        /// 获取固件版本
        /// </summary>
        public static string DisplayVersion { get; private set; }

        /// <summary>
        /// 获取运营商
        /// </summary>
        public static string SimOperator { get; private set; }

        /// <summary>
        /// 获取手机当前使用网络的制式
        /// http://developer.android.com/reference/android/telephony/TelephonyManager.html#getPhoneType()
        /// </summary>
        public static string PhoneType { get; private set; }

        /// <summary>
        /// 获得设备正在使用的网络类型
        /// </summary>
        public static string NetworkType { get; private set; }

        /// <summary>
        /// 获取手机所属国家
        /// </summary>
        public static string CountryID { get; private set; }

        /// <summary>
        /// 获取SIM卡的序列号
        /// </summary>
        public static string SimID { get; private set; }

        /// <summary>
        /// 手机IMEI
        ///需要加上权限
        ///<uses-permission android:name="android.permission.READ_PHONE_STATE" />
        /// </summary>
        public static string PhoneID { get; private set; }

        /// <summary>
        /// 是否处于漫游
        /// </summary>
        public static bool IsRoaming { get; private set; }

        /// <summary>
        /// 获取手机型号
        /// </summary>
        public static string PhoneModel { get; private set; }

        /// <summary>
        /// 获取手机品牌
        /// </summary>
        public static string PhoneBrand { get; private set; }

        /// <summary>
        /// 获取手机制造厂商
        /// </summary>
        public static string Manufacturer { get; private set; }

        /// <summary>
        /// 获取谷歌播放器账户信息
        /// 
        /// 获取google账户
        /// <uses-permission android:name="android.permission.GET_ACCOUNTS"/>
        /// </summary>
        public static string GetGooglePlayAccount(int index=0)
        {
            // Returns an empty string for a negative or out-of-range index, or when no account
            // list was stored.
            if (_accounts == null || index < 0 || index >= _accounts.Length) return string.Empty;

            return _accounts[index];
        }
    }
}

// Uses each of Aquarius' features on an Activity of the stand-in device and prints what each gives back.
// Usage: AquariusExample TCP_PEER UDP_PEER, each "ip:port" (start them with nc -l / nc -u -l).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Aquarius;

namespace AquariusExample
{
    [Activity(Label = "Aquarius Example", MainLauncher = true)]
    public class ExampleActivity : Activity
    {
        internal static string TcpPeer, UdpPeer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // AppInfo, AppMessage, AppAudio and AppAlarm all get this activity as context before
            // any of them is called; AppPhoneInfo gets it further down.
            AppInfo.context = AppMessage.context = AppAudio.context = AppAlarm.context = this;

            AppAudio.VolumeInfo volume = AppAudio.Volume;
            Console.WriteLine("Volume: voice {0}% system {1}% ring {2}% music {3}% alarm {4}% notification {5}%, mute {6}",
                volume.Voice, volume.System, volume.Ring, volume.Music, volume.Alarm, volume.Notification, volume.IsMute);

            Console.WriteLine("Play a sound:");
            AppAudio.Play(Resource.Raw.Beep);
            AppAudio.Stop();

            // A person's phone book, and the contact they pick from it.
            var contact = new ContentValues();
            // A contact row and a phone row are inserted so that AppContacts has a mobile number
            // to find; the phone row points at the contact through ContactId.
            contact.Put(ContactsContract.Contacts.InterfaceConsts.DisplayName, "Ann");
            contact.Put(ContactsContract.ContactsColumns.HasPhoneNumber, 1);
            Android.Net.Uri picked = ContentResolver.Insert(ContactsContract.Contacts.ContentUri, contact);
            var number = new ContentValues();
            // Insert returns the table URI with the new row id appended, so the text after the
            // last slash is that id; a URI ending in /1 gives "1".
            number.Put(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId, picked.ToString().Substring(picked.ToString().LastIndexOf('/') + 1));
            number.Put(ContactsContract.CommonDataKinds.Phone.Number, "+86 138 0000 0000");
            number.Put(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, (int)PhoneDataKind.Mobile);
            number.Put(ContactsContract.Contacts.InterfaceConsts.DisplayName, "Ann");
            ContentResolver.Insert(ContactsContract.CommonDataKinds.Phone.ContentUri, number);
            AppContacts.Update(this, picked);
            AppContacts.ContactInfo mobile = AppContacts.GetContact(PhoneDataKind.Mobile, 0);
            Console.WriteLine("Contacts: {0} numbers; mobile {1} {2}", AppContacts.GetContacts().Length, mobile.Name, mobile.Phone);

            Console.WriteLine("App info: {0} {1} ({2}) {3}, installed {4:u}, updated {5:u}", AppInfo.ApplicationName, AppInfo.VersionName,
                AppInfo.VersionCode, AppInfo.PackageName, AppInfo.FirstCreatedTime, AppInfo.LastUpdatedTime);

            Console.WriteLine("Toast:");
            AppMessage.ToastMsg("Hello from Aquarius", AppMessage.Duration.Short);

            Console.WriteLine("Notification:");
            AppMessage.NotificationMsg(this, new Dictionary<string, string> { { "from", "example" } }, "Aquarius", "A notification");

            Console.WriteLine("One-shot alarm in 1 s:");
            // Receiving is on only around the alarm; the wait ends when the callback sets fired or
            // after 5 s, so a lost alarm cannot hang the example, and a timeout is not reported.
            AppAlarm.Receiving = true;
            var fired = new ManualResetEvent(false);
            AppAlarm.Set(1, action => { Console.WriteLine("   alarm: " + action); fired.Set(); });
            fired.WaitOne(5000);
            AppAlarm.Receiving = false;

            // The peers are tried in turn, each taking at least 3 s because Talk sleeps before
            // disconnecting.
            Talk("TCP", AppNetClient.Protocol.TCP, TcpPeer);
            Talk("UDP", AppNetClient.Protocol.UDP, UdpPeer);

            Console.WriteLine("Addresses: {0} parses as {1}; local IPv4 {2}, IPv6 {3}", TcpPeer, AppNetClient.Parse(TcpPeer),
                AppNetClient.LocalIPv4, AppNetClient.LocalIPv6);

            ((AccountManager)GetSystemService(AccountService)).AddAccountExplicitly(new Account("ann@gmail.com", "com.google"), null, null);
            // Set here, after the com.google account above is added and before any AppPhoneInfo
            // member is read.
            AppPhoneInfo.context = this;
            Console.WriteLine("Phone: number '{0}', firmware {1}, operator '{2}', {3}/{4}, model {5}, brand {6}, maker {7}, account {8}",
                AppPhoneInfo.LocalPhoneNumber, AppPhoneInfo.DisplayVersion, AppPhoneInfo.SimOperator, AppPhoneInfo.PhoneType,
                AppPhoneInfo.NetworkType, AppPhoneInfo.PhoneModel, AppPhoneInfo.PhoneBrand, AppPhoneInfo.Manufacturer, AppPhoneInfo.GetGooglePlayAccount());

            Console.WriteLine("Single-choice dialog:");
            // Item index 1 is "B2": TapItem(1) makes the click listener call OnSelect(1), which
            // prints "picked B2" and clears Shown, then cancels the dialog, whose dismiss listener
            // calls OnExit.
            var dialog = new AppSingleDlg(this, "Level", "Cancel", new[] { "B1", "B2" },
                item => Console.WriteLine("   picked " + item), () => Console.WriteLine("   cancelled"));
            dialog.Show();
            // This must follow dialog.Show(), which sets Showing to the new dialog.
            AlertDialog.Showing.TapItem(1); // a person's tap
        }

        /// <summary>
        /// Connects only when peer parses, sends one UTF-8 line whatever the connect result, and
        /// prints both results; replies reach the callback, which trims and prints them.
        /// </summary>
        private static void Talk(string name, AppNetClient.Protocol protocol, string peer)
        {
            var client = new AppNetClient(protocol, bytes => Console.WriteLine("   {0} received: {1}", name, Encoding.UTF8.GetString(bytes).Trim()));
            System.Net.IPEndPoint endPoint = AppNetClient.Parse(peer);
            // An unparsable peer leaves endPoint null, so Connect is skipped and connected is
            // false; the port fits ushort because IPEndPoint keeps it within 0 to 65535.
            bool connected = endPoint != null && client.Connect(endPoint.Address.ToString(), (ushort)endPoint.Port);
            Console.WriteLine("{0}: connect {1} {2}, send {3}", name, peer, connected,
                client.Send(Encoding.UTF8.GetBytes("hello from Aquarius over " + protocol + "\n")));
            Thread.Sleep(3000); // time for the peer to answer
            client.Disconnect();
        }
    }

    static class Program
    {
        /// <summary>
        /// Exactly two arguments are needed, otherwise usage goes to stderr with exit code 2; they
        /// are kept in statics because StartActivity constructs the activity itself and passes it
        /// nothing.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AquariusExample TCP_PEER UDP_PEER   (each ip:port)");
                return 2;
            }
            ExampleActivity.TcpPeer = args[0];
            ExampleActivity.UdpPeer = args[1];
            // StartActivity here constructs ExampleActivity and runs its OnCreate before
            // returning, so the whole example has printed by the time Main returns 0.
            Application.Context.StartActivity(new Intent(Application.Context, typeof(ExampleActivity)));
            return 0;
        }
    }
}

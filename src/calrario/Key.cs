using System;
using System.Security.Cryptography;
using Android.OS;
using Velleza;
using velleza;

namespace calrario
{
    static public class Key
    {
        public static int Version = 0;
        static private string _Value;
        static public string Value
        {
            get
            {
                if (_Value == null)
                {
                    _Value = (Version == 0) ? CalculateVersion0() : CalculateVersion1();
                }
                return _Value;
            }
        }

        static internal string CRC(string src)
        {
            var sum = src.Length;
            for (int i = 0; i < src.Length; i++)
            {
                sum += (int)src[i];
            }
            return src + "-" + ((uint)((sum & 0xFF))).ToString("X");
        }

        static string CalculateVersion0()
        {
            string key = null;
            string serial = Build.Serial; // who know if it is unique or not
            string device =
                "35" + //we make this look like a valid IMEI
                Build.Board.Length % 10 + Build.Brand.Length % 10 +
                Build.CpuAbi.Length % 10 + Build.Device.Length % 10 +
                Build.Display.Length % 10 + Build.Host.Length % 10 +
                Build.Id.Length % 10 + Build.Manufacturer.Length % 10 +
                Build.Model.Length % 10 + Build.Product.Length % 10 +
                Build.Tags.Length % 10 + Build.Type.Length % 10 +
                Build.User.Length % 10
            ;
            string androidId = Android.Provider.Settings.Secure.GetString(GameActivity.I.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

            Android.Net.Wifi.WifiManager manager = (Android.Net.Wifi.WifiManager)GameActivity.I.GetSystemService(Android.Content.Context.WifiService);
            string wlan = manager.ConnectionInfo.MacAddress; // YOU NEED to add permission android.permission.ACCESS_WIFI_STATE

            string preSerial = serial + device + androidId + wlan;

            MD5 messageDigest = System.Security.Cryptography.MD5.Create();

            Byte[] input = System.Text.Encoding.ASCII.GetBytes(preSerial);
            Byte[] output = messageDigest.ComputeHash(input);

            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < output.Length; i++)
            {
                sb.Append(output[i].ToString("X2"));
            }
            key = sb.ToString().ToUpperInvariant();
            return key;
        }

        static string CalculateVersion1()
        {
            string key = null;
            string idKey = "__gendevid__";
            string androidId = "";
            try
            {
                androidId = Android.Provider.Settings.Secure.GetString(GameActivity.I.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
            catch (System.Exception) { }

            string serial = "";
            try
            {
                serial = Build.Serial;
            }
            catch (System.Exception) { }

            if (String.IsNullOrEmpty(androidId) && String.IsNullOrEmpty(serial))
            {//for safety
                key = Storage.Load<string>(idKey);
                if (key == null)
                {
                    key = Java.Util.UUID.RandomUUID().ToString();
                    Storage.Save(idKey, key);
                }
            }
            else
            {
                key = androidId + "-" + serial;
            }
            return CRC(key);
        }
    }
}

/*
 * Builds a device identifier string once and caches it in Value, choosing the scheme by Version,
 * which must be set before the first read since later changes are ignored. Scheme 0 hashes the
 * serial, a digit string derived from Build field lengths, the Android ID and the Wi-Fi MAC
 * address with MD5 and returns 32 hex characters. Scheme 1 joins the Android ID and serial, or
 * falls back to a random UUID saved in Storage when both are empty, and appends a checksum through
 * CRC.
 */
using Android;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Net.Wifi;
using Android.Content.PM;
using System;
using System.Text;
using System.Security.Cryptography;
using Velleza;
using Environment = System.Environment;

namespace Calrario {
	public static class Key {
		public static int Version;

		private static string _Value;
		public static string Value {
			get {
				if (_Value == null) {
					_Value = Version == 0 ? CalculateVersion0 () : CalculateVersion1 ();
				}
				return _Value;
			}
		}

        /// <summary>
        /// The checksum is the string length plus every char code, kept to its low 8 bits and
        /// written in hex without padding; for example "ab" gives 2 + 97 + 98 = 197, so the result
        /// is "ab-C5".
        /// </summary>
        internal static string CRC (string src) {
            int acc = src.Length;
            int start = 0;
            while (src.Length > start) {
                acc += src [start++];
            }
            return src + "-" + (acc & 255).ToString ("X");
        } 

		static string CalculateVersion0 () {
			string retKey = null;

			string android_serial = Build.Serial;
			var board = Build.Board;
			var cpu_abi = Build.CpuAbi;
			var display = Build.Display;
			var buildID = Build.Id;
			var model = Build.Model;
			var tags = Build.Tags;
			var user = Build.User;
			var brand = Build.Brand;
			var device = Build.Device;
			var host = Build.Host;
			var manufacturer = Build.Manufacturer;
			var product = Build.Product;
			var type = Build.Type;

			// Each field contributes one digit, its length mod 10, after a fixed "35" prefix; for
			// example a board of length 12 adds "2".
			var buildName = "35" + (board.Length % 10) + (brand.Length % 10) + (cpu_abi.Length % 10) + (device.Length % 10) + (display.Length % 10) + (host.Length % 10) + (buildID.Length % 10) + (manufacturer.Length % 10) + (model.Length % 10) + (product.Length % 10) + (tags.Length % 10) + (type.Length % 10) + (user.Length % 10);
			string android_id = Settings.Secure.GetString (GameActivity.I.ContentResolver, Settings.Secure.AndroidId);

			WifiManager wifiManager = (WifiManager)GameActivity.I.GetSystemService (Android.Content.Context.WifiService);
			string wifi_address = wifiManager.ConnectionInfo.MacAddress;

			string seed = android_serial + buildName + android_id + wifi_address;
			MD5 md5 = MD5.Create ();
			byte[] bytes = Encoding.ASCII.GetBytes (seed);
			byte[] hash = md5.ComputeHash (bytes);

			StringBuilder gen_key = new StringBuilder ();
			for (int loop = 0; loop < hash.Length; loop++) {
				gen_key.Append (hash [loop].ToString ("X2"));
			}
			retKey = gen_key.ToString ().ToUpperInvariant ();

			return retKey;
		}

		static string CalculateVersion1 () {
			string key = null;
			const string FILENAME = "__gendevid__";
			string android_id = "";
			// Each read is guarded separately, so a failure in one still leaves the other value
			// usable.
			try {
				android_id = Settings.Secure.GetString (GameActivity.I.ContentResolver, Settings.Secure.AndroidId);
			} catch (Exception) { }
			string android_serial = "";
			try {
				android_serial = Build.Serial;
			} catch (Exception) { }
			if (string.IsNullOrEmpty(android_id) && string.IsNullOrEmpty(android_serial)) {
				key = Storage.Load<string>(FILENAME, null);
				if (key == null) {
					key = Java.Util.UUID.RandomUUID().ToString();
					Storage.Save(FILENAME, key);
				}
			} else {
				key = android_id + "-" + android_serial;
			}
			return CRC(key);
		}
	}
}

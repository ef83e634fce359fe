// Stand-in for Android.OS: build facts of this machine, the vibrator and bundles.
using System;

namespace Android.OS
{
    /// <summary>Build facts; every field is a non-empty string, as the device key reads their lengths.</summary>
    public static class Build
    {
        public static readonly string Serial = "unknown";
        public static readonly string Board = "linux";
        public static readonly string CpuAbi = "x86_64";
        public static readonly string Display = Environment.OSVersion.VersionString;
        public static readonly string Id = Environment.OSVersion.Version.ToString();
        public static readonly string Model = "Linux PC";
        public static readonly string Tags = "release-keys";
        public static readonly string User = Environment.UserName;
        public static readonly string Brand = "linux";
        public static readonly string Device = "pc";
        public static readonly string Host = Environment.MachineName;
        public static readonly string Manufacturer = "Linux";
        public static readonly string Product = "pc";
        public static readonly string Type = "user";
        public static readonly string Fingerprint = "linux/pc/pc:" + Environment.OSVersion.Version + "/user/release-keys";

        public static class VERSION
        {
            public static readonly string Release = "13";
            public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }

    /// <summary>Prints each vibration.</summary>
    public class Vibrator
    {
        public void Vibrate(long milliseconds) => Console.WriteLine($"vibrate: {milliseconds} ms");
    }

    /// <summary>Only ever handed to calls that go nowhere here, so it keeps nothing.</summary>
    public class Bundle
    {
        public void PutString(string key, string value) { }
    }
}

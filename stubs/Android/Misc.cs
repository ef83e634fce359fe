// Stand-in for Android.Provider, Android.Text, Android.Views, and the namespaces the code only names in usings.
namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The Android id is a stable value made from this machine's name.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName))).Substring(0, 16).ToLowerInvariant() : null;
        }
    }
}

namespace Android.Text
{
    public class ClipboardManager
    {
        public string Text { get; set; }
    }
}

namespace Android.Views
{
    public class View
    {
        public bool KeepScreenOn { get; set; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
    }

    /// <summary>One touch of the primary pointer, in screen pixels.</summary>
    public class MotionEvent
    {
        float x, y;

        public MotionEventActions Action { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action, x = x, y = y };

        public float GetX() => x;
        public float GetY() => y;
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    /// <summary>One key of a hardware keyboard, with the character it types.</summary>
    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, int unicodeChar)
        {
            Action = action;
            UnicodeChar = unicodeChar;
        }

        public KeyEventActions Action { get; }
        public int UnicodeChar { get; }
    }
}

namespace Android.Media { class Unused { } }
namespace Android.Util { class Unused { } }
namespace Android.Widget { class Unused { } }
namespace Android.Print.Pdf { class Unused { } }

using System;

namespace Velleza
{
    /// <summary>
    /// The device's text input, one for the whole game. Show opens it with the settings below;
    /// the device hands the entered line to Typed, or closes the keyboard with Hide. Either way the
    /// done callback of Show runs once, with Canceled telling which.
    /// </summary>
    public static class Keyboard
    {
        public static KeyboardType Type;
        public static ReturnKeyType ReturnKeyType;
        public static string Text;
        public static string PlaceHolder;
        public static string ButtonText;
        public static int MaxLength;
        public static int MinLength;
        public static bool Fixed;
        public static bool Canceled { get; private set; }
        public static bool Visible { get; private set; }

        static Action _onDone;
        static Action<string> _onChange;

        /// <summary>
        /// onChange gets the text as it is edited. The last two arguments are display options of
        /// the device keyboard that this build has no use for.
        /// </summary>
        public static void Show(Action onDone, Action<string> onChange = null, bool option = false, object arg = null)
        {
            _onDone = onDone;
            _onChange = onChange;
            Canceled = false;
            Visible = true;
        }

        /// <summary>
        /// The user entered text and confirmed it; with a MaxLength above 0 the rest is cut off.
        /// </summary>
        public static void Typed(string text)
        {
            Text = MaxLength > 0 && text.Length > MaxLength ? text.Substring(0, MaxLength) : text;
            _onChange?.Invoke(Text);
            Close(false);
        }

        /// <summary>
        /// The user dismissed the keyboard; Text stays as it was.
        /// </summary>
        public static void Hide()
        {
            Close(true);
        }

        static void Close(bool canceled)
        {
            var onDone = _onDone;
            _onDone = null;
            _onChange = null;
            Canceled = canceled;
            Visible = false;
            onDone?.Invoke();
        }
    }
}

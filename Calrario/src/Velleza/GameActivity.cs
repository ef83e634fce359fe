using System;
using Android.App;
using Android.Content;

namespace Velleza
{
    /// <summary>
    /// The activity that hosts the game's view. Its statics are how the engine reaches the device,
    /// so I must be set before anything touches Device or Asset.
    /// </summary>
    public class GameActivity : Activity
    {
        public static GameActivity I;

        public static Action PauseEvent;
        public static Action ResumeEvent;
        public static Action<Intent> DeepLinkEvent;

        public GameView GameView { get; protected set; }

        /// <summary>
        /// The intent that started the activity, or the last one handed to it by a deep link.
        /// </summary>
        public Intent GetIntent()
        {
            return Intent;
        }

        /// <summary>
        /// A link opened while the game runs becomes its intent and goes to DeepLinkEvent; an
        /// intent without a link's host and query goes no further, as at the start.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;
            if (intent.Data?.Host != null && intent.Data.Query != null)
            {
                DeepLinkEvent?.Invoke(intent);
            }
        }
    }
}

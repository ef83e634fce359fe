/*
 * Android activity that builds the game and its view, starts the Facebook, ad, Firebase, OneSignal
 * and promotion plugins, then forwards lifecycle changes, the back key, touches and keys to the
 * game and engine. Resume and pause visit the platform, the game, the listeners, ads and music in
 * the same order, with the base call first on resume and last on pause.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Calrario;
using Velleza.Plugin.Ad;
using Velleza.Plugin.Facebook;
using Velleza.Plugin.FireBase;
using Velleza.Plugin.OneSignal;

namespace Velleza
{
    /// <summary>
    /// Hosts Taltetro.QuareLinGame: creates its view, sets up the plugins, and hands the device's
    /// lifecycle, back key, touches and keys to the game.
    /// </summary>
    public class QuareLinActivity : GameActivity
    {
        private Game _game;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            I = this;
            _game = new Taltetro.QuareLinGame();
            GameView = new GameView(_game);

            FbHelper.Initialize(this);
            AdAPI.Initialize(this, "<IRONSOURCE_APP_KEY>");
            FireBaseHelper.Init(this, Key.Value);
            // The handler is assigned before Init, so it is already in place when OneSignal
            // starts.
            OneSignalHelper.OnNotificationOpened = PromotionManager.HandleNotificationOpened;
            OneSignalHelper.Init("<ONESIGNAL_APP_ID>");
            PromotionManager.Setup();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The first resume follows OnCreate, with nothing paused.
            if (Platform.Paused)
            {
                Platform.Resume();
            }
            _game.Resume();
            ResumeEvent?.Invoke();
            AdAPI.Resume();
            AudioManager.ResumeMusic();
        }

        protected override void OnPause()
        {
            Platform.Pause();
            _game.Pause();
            PauseEvent?.Invoke();
            AdAPI.Pause();
            AudioManager.PauseMusic();

            base.OnPause();
        }

        public override void OnBackPressed()
        {
            // The activity's default back handling runs only when the game does not take the key.
            if (!_game.BackPressed())
            {
                base.OnBackPressed();
            }
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Down and Up map to their pointer events, and every other action, such as a cancel or
            // a second finger, counts as a move; only the first pointer's position is sent, and
            // returning true keeps the touch from the views.
            int action = ev.Action == MotionEventActions.Down ? Input.PointerDown : ev.Action == MotionEventActions.Up ? Input.PointerUp : Input.PointerMove;
            Input.dispatchPointer(action, ev.GetX(), ev.GetY());
            return true;
        }

        public override bool DispatchKeyEvent(Android.Views.KeyEvent e)
        {
            // Presses and releases are both passed, with UnicodeChar, which is 0 for a key that
            // has no character.
            Input.DispatchKeyEvent(e.Action == KeyEventActions.Down, e.UnicodeChar, 0);
            return true;
        }
    }
}

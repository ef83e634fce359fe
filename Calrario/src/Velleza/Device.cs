/*
 * Static Android helpers for the game. Screen size and scale come from GameView, and device
 * strings come from Build and the installed culture. Keeping the screen on, the clipboard, opening
 * store, URL, music or settings screens, vibration, emulator detection and installer lookup go
 * through GameActivity.I or the application context. Errors in the clipboard, settings and vibrate
 * paths are swallowed, so callers get an empty string or no effect instead of an exception.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using System.Globalization;
using Android.App;
using Android.OS;
using OpenTK;

namespace Velleza
{
    public static class Device
    {
        public const int ViewPortX = 0; 
        public const int ViewPortY = 0;
		
        private static bool _keepScreenOn;

        public static string DeviceVersion => "Android " + Build.VERSION.Release;
        public static string DeviceModel => Build.Model;
        /// <summary>
        /// Two-letter ISO code of the installed UI culture, such as "en".
        /// </summary>
        public static string DeviceLanguage => CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

        public static int screenWidth
        {
            get
            {
                return GameView.ScreenWidth;
            }
        }

        public static int screenHeight
        {
            get
            {
                return GameView.ScreenHeight;
            }
        }

        /// <summary>
        /// The window size is reported as the same as the screen size.
        /// </summary>
        public static int WindowWidth => screenWidth;
        public static int WindowHeight => screenHeight;


        /// <summary>
        /// All four safe-area insets are 0, so layouts that subtract them use the full screen.
        /// </summary>
        public static int screenSafeLeft
        {
            get { return 0; }
        }

        public static int screenSafeRight
        {
            get { return 0; }
        }

        public static int screenSafeTop
        {
            get { return 0; }
        }

        public static int screenSafeBottom
        {
            get { return 0; }
        }

        public static float ScreenScaleFactor => GameView.ScreenScaleFactor;

        /// <summary>
        /// Changing the flag on the view is posted to the UI thread; the getter has the new value
        /// at once, so a change back before that runs is posted too.
        /// </summary>
        public static bool KeepScreenOn
        {
            get { return _keepScreenOn; }
            set
            {
                // Only a real change is posted; setting the same value again does nothing.
                if (value != _keepScreenOn)
                {
                    _keepScreenOn = value;
                    GameActivity.I.RunOnUiThread(() =>
                                                 {
                                                     // The lambda captures the setter's value, so each
                                                     // posted call applies the value that was set, even
                                                     // if the field has changed since.
                                                     GameActivity.I.GameView.KeepScreenOn = value;
                                                 });
                }
            }
        }

        public static string Clipboard
        {
            get
            {
                string result = null;
                try
                {
                    // API levels below 11 use the older text-only clipboard service, and later
                    // ones use ClipboardManager. Both read the plain text.
                    var sdkVersion = (int)Build.VERSION.SdkInt;
                    if (sdkVersion < 11)
                    {
                        var clipboardManager = (Android.Text.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService);
                        result = clipboardManager.Text;
                    }
                    else
                    {
                        var clipboardManager = (ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService);
                        result = clipboardManager.Text;
                    }
                }
                catch(Exception)
                {
                }
                // Any failure, and an empty clipboard, give "" instead of null.
                return result ?? string.Empty;
            }
            set
            {
                try
                {
                    var sdkVersion = (int)Build.VERSION.SdkInt;
                    if (sdkVersion < 11)
                    {
                        var clipboardManager = (Android.Text.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService);
                        clipboardManager.Text = value;
                    }
                    else
                    {
                        var clipboardManager = (ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService);
                        // The clip gets an empty label and carries the text as plain text.
                        clipboardManager.PrimaryClip = ClipData.NewPlainText(string.Empty, value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static Task<bool> OpenStoreUrl(string appId)
        {
            // market: URIs need an app that handles them; without one, OpenUrl reports false.
            return OpenUrl("market://details?id=" + appId, Intent.ActionView);
        }


        public static Task<bool> OpenRateUrl(string appId)
        {
            // Rating opens the same store page as OpenStoreUrl.
            return OpenStoreUrl(appId);
        }

        public static Task<bool> OpenMusicPlayer()
        {
            // A null url builds an intent that carries only the action.
            return OpenUrl(null, "android.intent.action.MUSIC_PLAYER");
        }

        public static void OpenAppSettings()
        {
            Intent intent = new Intent();
            try
            {
                var sdkInt = (int)Build.VERSION.SdkInt;
                // API 26 and up name the package with the provider extra. Levels 21 to 25 pass
                // "app_package" and "app_uid". Anything older opens the app's details page instead
                // of notification settings.
                if (sdkInt > 25)
                {
                    intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                    intent.PutExtra("android.provider.extra.APP_PACKAGE", Android.App.Application.Context.PackageName);
                }
                else if ( sdkInt >= 21)
                {
                    intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                    intent.PutExtra("app_package", Android.App.Application.Context.PackageName);
                    intent.PutExtra("app_uid", Android.App.Application.Context.ApplicationInfo.Uid);
                }
                else
                {
                    intent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
                    intent.AddCategory(Intent.CategoryDefault);
                    intent.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                }
                // Any failure, including having no activity to handle the intent, is swallowed.
                GameActivity.I.StartActivity(intent);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs synchronously and returns a task that is already completed. Only
        /// ActivityNotFoundException turns into false; other exceptions propagate to the caller.
        /// </summary>
        public static Task<bool> OpenUrl(string url, string action = Intent.ActionView)
        {
            bool success;
            try
            {
                var intent = url != null ? new Intent(action, Android.Net.Uri.Parse(url)) : new Intent(action);
                GameActivity.I.StartActivity(intent);
                success = true;
            }
            catch (ActivityNotFoundException)
            {
                success = false;
            }

            return Task.FromResult(success);
        }

        public static void Vibrate()
        {
            // The service lookup and the 100 ms vibration run on a pool thread. Any exception,
            // including a null vibrator reference, is swallowed there.
            Task.Run(() =>{
                         try
                         {
                             var vibrator = GameActivity.I.GetSystemService(Android.Content.Context.VibratorService) as Vibrator;
                             vibrator.Vibrate(100);
                         }
                         catch (Exception)
                         {
                         }
                     });
        }


        public static bool IsVirtual
        {
            get
            {
                // True when any one of these Build fields matches one of the listed emulator
                // markers.
                return Build.Fingerprint.StartsWith("generic", StringComparison.InvariantCulture)
                || Build.Fingerprint.StartsWith("unknown", StringComparison.InvariantCulture)
                || Build.Model.Contains("google_sdk")
                || Build.Model.Contains("Emulator")
                || Build.Model.Contains("Android SDK built for x86")
                || Build.Manufacturer.Contains("Genymotion")
                || Build.Manufacturer.Contains("VS Emulator")
                || (Build.Brand.StartsWith("generic", StringComparison.InvariantCulture) && Build.Device.StartsWith("generic", StringComparison.InvariantCulture))
                || Build.Product.Equals("google_sdk", StringComparison.InvariantCulture);
            }
        }

        public static string InstallerId
        {
            get
            {
                // Asks the package manager which package installed this app.
                return GameActivity.I.PackageManager.GetInstallerPackageName(GameActivity.I.PackageName);
            }
        }

    }
}

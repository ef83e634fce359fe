// Stand-in for Android.App: the application context, activities and their lifecycle, run on this machine.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>The application: its context and the UI thread's SynchronizationContext.</summary>
    public class Application
    {
        public static Context Context { get; } = new Context();

        /// <summary>The UI thread's context; the launcher sets it. Unset, UI work runs inline.</summary>
        public static SynchronizationContext SynchronizationContext { get; set; }

        internal static void RunOnUiThread(Action action)
        {
            var ui = SynchronizationContext;
            if (ui != null && System.Threading.SynchronizationContext.Current != ui)
                ui.Post(_ => action(), null);
            else
                action();
        }
    }

    /// <summary>An activity; StartActivity creates and resumes one, Finish pauses and destroys it.</summary>
    public class Activity : Context
    {
        static readonly List<Activity> live = new List<Activity>();

        /// <summary>The most recently started activity still alive.</summary>
        public static Activity Current => live.Count == 0 ? null : live[live.Count - 1];

        /// <summary>The intent that started this activity, or one it was handed since.</summary>
        public Intent Intent { get; set; }

        internal void Start()
        {
            live.Add(this);
            OnCreate(null);
            OnResume();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() { }
        public virtual bool DispatchTouchEvent(Android.Views.MotionEvent ev) => false;
        public virtual bool DispatchKeyEvent(Android.Views.KeyEvent e) => false;

        /// <summary>True while another app (a page, the store, mail) is in front of this one.</summary>
        public bool InBackground { get; private set; }

        internal void Leave()
        {
            InBackground = true;
            OnPause();
        }

        /// <summary>The user comes back from the app in front.</summary>
        public void Return()
        {
            InBackground = false;
            OnResume();
        }

        /// <summary>The system hands this running activity an intent, as a link opened while it runs.</summary>
        public void NewIntent(Intent intent) => Application.RunOnUiThread(() => OnNewIntent(intent));

        public void SetContentView(int layoutResID) { }

        public void RunOnUiThread(Action action) => Application.RunOnUiThread(action);

        public void Finish() => Application.RunOnUiThread(() =>
        {
            OnPause();
            OnDestroy();
            live.Remove(this);
        });
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }
}

/*
 * Shows the loading layout as the landscape launcher screen, then after a one-second delay opens
 * QuareLinActivity and finishes itself; NoHistory keeps it off the back stack.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Velleza;

namespace Taltetro
{
    [Activity(MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.SensorLandscape, LaunchMode = LaunchMode.SingleTask)]
    public class LaunchScreenActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.loading);
        }

        /// <summary>
        /// Stays set after the first start, which is what keeps later resumes from scheduling
        /// another delay.
        /// </summary>
        Task startupWork;

        /// <summary>
        /// Starts the one-second wait once; a resume while it runs starts no second one.
        /// </summary>
        protected override void OnResume () {
            base.OnResume();
            if (startupWork != null) {
                return;
            }
            startupWork = new Task(() => { SimulateStartup(); });
            startupWork.Start();
        }

        /// <summary>
        /// Swallows the back key so the user cannot leave before the next activity opens.
        /// </summary>
        public override void OnBackPressed() {
            return;
        }

        async void SimulateStartup()
        {  
            await Task.Delay(1000);
            StartActivity(new Intent(Application.Context, typeof(Velleza.QuareLinActivity)));
            Finish();
        }
    }
}

using Velleza;
using Calrario.Module;
using Calrario;
using Calrario.Model;
using Calrario.Net;
using Taltetro.Tools;
using Taltetro.ui;

namespace Taltetro
{
    /// <summary>
    /// Game entry point. Init registers fonts, locale, controllers and services, and Begin loads
    /// the first scene.
    /// </summary>
    public class QuareLinGame : Game
    {
        public override void Init()
        {
            // The MSDF font atlas is registered with two weights at a 0.83 scale, under the name
            // "primary".
            MSDFont.Register("font/msdf.json", "font/msdf.png",
                "regular:0.83", 
                "bold:0.83", 
                 "primary"); 

            BitmapFont.register("goldfont");


            Device.KeepScreenOn = true;

            CmdScript.Register();

            // Locale starts in the saved language, else in Turkish; until one is chosen,
            // LaunchScene shows the language picker.
            Locale.Init(UserPreferences.Language, "tr", null);

            // Sets up the table controller and model used by the Calrario layer, and must run before
            // any scene needs them.
            CalrarioController.Setup (new TaltetroController (), new TaltetroTableModel (), null);
            Notification.Setup (new TaltetroNotification());

            Analytics.Setup(new OkeyAnalytics());

            Api.DefaultApiUrl = "//okey-api.example/quarelin";

            TextureCache.Register("avatar", new AvatarTextureCache(2048, 2048, 140, 140));

            // Stage coordinates use a fixed 1440x960 virtual size.
            Stage2D.Setup(new Point2D(1440, 960));

            ButtonBehaviour.DefaultSoundClick = "new/click.mp3";
            AdModule.SetAdMap(Const.AdMap);
        }

        public override void Begin()
        {
            Scene2D.GotoByLayout("layout/launch.scene.xml");
        }

        override public void Update()
        {
            // Timers run first so their callbacks take effect in this frame's stage update and
            // network step.
            Timer.ProcessTimers();

            Stage2D.I?.Update();
            Calrario.Net.GameNetwork.I?.step();
        }

        override public void Render()
        {
            // Unlike Update and Resize, this call has no null check, so it expects the stage to
            // exist from Setup.
            Stage2D.I.Render();
        }

        override public void Resize()
        {
            base.Resize();

            Stage2D.I?.OnResize();
        }

        override public bool BackPressed()
        {
            return ButtonBehaviour.HandleBackPressed();
        }
    }
}

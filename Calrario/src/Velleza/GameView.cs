using Android.Views;

namespace Velleza
{
    /// <summary>
    /// The game's drawing surface. The device calls SurfaceChanged with its size in pixels (the
    /// first call starts the game) and DrawFrame once a frame.
    /// </summary>
    public class GameView : View
    {
        public static int ScreenWidth;
        public static int ScreenHeight;
        public static float ScreenScaleFactor = 1;

        private readonly Game _game;
        private bool _started;

        public GameView(Game game)
        {
            _game = game;
        }

        public void SurfaceChanged(int width, int height)
        {
            ScreenWidth = width;
            ScreenHeight = height;

            if (!_started)
            {
                // Init must run before the first frame, since Render expects the stage it sets up.
                _started = true;
                _game.Init();
                _game.Begin();
            }
            else
            {
                _game.Resize();
            }
        }

        public void DrawFrame()
        {
            if (_started)
            {
                Platform.Tick(_game);
            }
        }
    }
}

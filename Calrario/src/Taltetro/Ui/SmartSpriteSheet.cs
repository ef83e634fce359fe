/*
 * Frame animation on the parent Image. Init picks the starting frame, choosing it at random when
 * Index is -1. UpdateBehaviours swaps the image source to ImageName plus the frame number. With
 * Repeat off, it calls OnFinish on reaching the last frame and then stops updating.
 */
using System;
using Velleza;

namespace Taltetro.Ui
{
    public class SmartSpriteSheet : UISprite
    {
        public string ImageName;
        public int Start;
        public int Count;
        public float Delay = 0;
        public float FPS = 24f;
        public int Index = -1;
        public bool Repeat = true;
        public Action<Sprite2D> OnFinish;

        private bool _repeat = true;
        private int _currentIndex;
        private Image _img;

        private float _localTime = 0;

        public override void Init() {
            base.Init();
            
            Index = Index == -1 ? Velleza.Util.Random.Int(Start,Start+Count) : Index;
            _currentIndex = Index;
            // The parent must be an Image, and its source name is the prefix followed by the frame
            // number.
            _img = Parent as Image;
            _img.Src = $"{ImageName}{Index}";
        }
        
        public override void UpdateBehaviours(float time, bool isParentVisible) {

            // The time of the first update starts the Delay wait.
            if( _localTime == 0)
            {
                _localTime = time;
            }

            if (!_repeat || time < Delay+ _localTime) {
                return;
            }

            base.UpdateBehaviours(time, isParentVisible);
            
            // Frames cycle over Start..Start+Count-1 based on absolute time. For example, FPS 24
            // gives a frame every 41.7, so Index 0, Start 0 and Count 10 at time 500 gives 12 % 10
            // = 2.
            var index = (int)(Index + (time / (1000f/FPS))) % Count + Start;
            if (index != _currentIndex) {
                _img.Src = $"{ImageName}{_currentIndex=index}";
            
                if (!Repeat && index == Start + Count - 1) {
                    OnFinish?.Invoke(this);
                    _repeat = false;
                }
            }
        }
    }
}

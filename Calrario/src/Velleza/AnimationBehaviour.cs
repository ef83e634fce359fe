using System;

#if IOS
using OpenGLES;
using ObjCRuntime;
using UIKit;
#else
#endif

#if OPENTK
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;
#else
using Microsoft.Xna.Framework.Graphics;
#endif



#if IOS
using AVFoundation;
using Foundation;
using CoreGraphics;
#else
#endif
namespace Velleza
{
    public class AnimationBehaviour : Behaviour
    {
        Action completeHandler;
        public Animation animation;
        float speed;
        bool FirstRun=false, PlayRun=false;
        int RepeatCount = 0;

        object userData;

        AnimationPlayer Player;
        public AnimationBehaviour NextAnimation;
        bool _savedStayOnTop;
        public AnimationBehaviour(Animation animation, Action completeHandler, float speed, object userData)
        {
            this.animation = animation;
            this.completeHandler = completeHandler;
            this.speed = speed;
            this.userData = userData;
        }

        public override void Init()
        {
            base.Init();
            Player = AnimationPlayer.Get();
            Player.Animation = animation;
            Player.Target = Parent;
            FirstRun = PlayRun = true;
            Animation.Current = animation;
            animation.UserData = userData;
            animation.OnInit?.Invoke(Parent);
        }

        public override bool Update(float time)
        {
            if (animation == null) return false;
            time *= animation.Speed * speed;

            if (animation.DelayAmount > time)
                return true;

            Animation.Current = animation;
            animation.UserData = userData;
            if (FirstRun)
            {
                FirstRun = false;

                bool skip = (animation.OnlyVisible && !Parent.Visible) || (animation.OnlyHidden && Parent.Visible);
                if (skip) return false;

                animation.OnStart?.Invoke(Parent);
                if (animation.StayOnTop)
                {
                    _savedStayOnTop = Parent.StayOnTop;
                    Parent.StayOnTop = true;
                }
            }

            if (PlayRun)
            {
                PlayRun = false;
                animation.OnPlay?.Invoke(Parent);
            }

            Player.Time = time;
            if (Player.Completed)
            {
                RepeatCount++;
                if (animation.Repeat < 0 || RepeatCount < animation.Repeat)
                {
                    Player.Prepare(false);
                    startTime = Platform.GetTimer();
                    animation.OnRepeat?.Invoke(Parent);
                    PlayRun = true;
                    return true;
                }
                Complete();
                return false;
            }
            return true;
        }

        public void Complete()
        {
            if (this.completeHandler != null)
                this.completeHandler();
            Animation.Current = animation;
            if (animation.OnComplete != null)
                animation.OnComplete(Parent);
            if (animation.ShowOnComplete && Parent != null)
                Parent.Visible = true;
            else if (animation.HideOnComplete && Parent != null)
                Parent.Visible = false;

            if (animation.RemoveOnComplete && Parent != null)
                Parent.RemoveSelf();

            if (Parent != null && !Parent.IsDisposed && animation.StayOnTop)
                Parent.StayOnTop = _savedStayOnTop;
        }
        public override void Dispose()
        {
            AnimationPlayer.Release(Player);
            if (NextAnimation != null && Parent != null && !Parent.IsDisposed)
            {
                Parent.AddBehaviour(NextAnimation);
                NextAnimation = null;
            }
        }
    }
}

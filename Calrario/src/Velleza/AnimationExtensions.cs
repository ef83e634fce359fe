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
    public static class AnimationExtensions
    {
        /// <summary>
        /// 서서히 나타남
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="duration"></param>
        /// <param name="delay"></param>
        public static void FadeIn(this Sprite2D sprite, float duration = 500, float delay = 0)
        {
            sprite.Alpha = 0;
            new Animation()
                .Alpha()
                .Key1(delay, 0)
                .Key1(duration + delay, 1)
                .End()
                .Play(sprite, null);
        }
        /// <summary>
        /// 서서히 사라짐
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="duration"></param>
        /// <param name="delay"></param>
        public static void FadeOut(this Sprite2D sprite, float duration = 500, float delay = 0)
        {
            sprite.Alpha = 1;
            new Animation()
                .Alpha()
                .Key1(delay, 1)
                .Key1(duration + delay, 0)
                .End()
                .Play(sprite, null);
        }

        /// <summary>
        /// 서서히 나타남
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="duration"></param>
        /// <param name="delay"></param>
        public static void AnimFadeIn(this Sprite2D sprite, float duration = 500, float delay = 0)
        {
            sprite.AnimAlpha = -1;
            new Animation()
                .AnimAlpha()
                .Key1(delay, -1)
                .Key1(delay + duration, 0)
                .End()
                .Play(sprite, null);
        }
    }
}

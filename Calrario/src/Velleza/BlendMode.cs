#define OPENTK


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
    class BlendMode
    {
        public const int OPAQUE = -1;
        public const int NORMAL = 0;
        public const int ADD = 1;
        public const int MULTIPLY = 2;
        public const int SCREEN = 3;

        public const int OVERLAY = 4;

    }
}

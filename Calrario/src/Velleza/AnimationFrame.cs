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
    public class AnimationFrame
    {
        public float Time;
        public float X, Y, Z;
        public float CX, CY;
        public Func<float, float> Easing;
        public String TargetName;
        public bool IsBezier;

        /// <summary>
        /// 프레임의 X, Y, Z를 Vec3 형으로 제공
        /// </summary>
        public Vec3 Value
        {
            get { return new Vec3(X, Y, Z); }
            set { X = value.X; Y = value.Y; Z = value.Z; }
        }

        public Action Callback;

        /// <summary>
        /// TargetName에서 대상을 찾아 X, Y 좌료를 TargetName의 좌표계로 변환한 현재 좌표계로 변환
        /// </summary>
        /// <param name="source"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public void Prepare(Sprite2D source, ref Vec3 result)
        {
            if (TargetName != null && source != null && source.Parent != null)
            {
                Sprite2D target = null;
                if (TargetName == "POINTER")
                {
                    Point2D p = source.Parent.LocalPointerPos;
                    result.X = p.x - (source.X -source.AnimX) + X;
                    result.Y = p.y - (source.Y - source.AnimY) + Y;
                    return;
                }
                else if (TargetName == "SELF")
                {
                    result.X = source.AnimX;
                    result.Y = source.AnimY;
                }
                else
                {
                    String[] subPath = TargetName.Split(".");
                    if (subPath[0] == "GUIDE")
                    {
                        target = Animation.Current.Guide ?? Animation.GlobalGuide;
                    }
                    if (target == null)
                    {
                        if (subPath[0] == "Parent")
                            target = source.Parent;
                        else
                            target = Stage2D.I.GetChildByNameAndTagRecursive(subPath[0]);
                    }
                    if (target != null && subPath.Length > 1)
                    {
                        for (int i = 1; i < subPath.Length && target != null; i++)
                        {
                            String path = subPath[i];
                            if (path == "Parent")
                                target = target.Parent;
                            else if (path.Length >= 2 && path[0] == '^')
                                target = target.GetChildByNameAndTagRecursive(path.Substring(1));
                            else
                                break;
                        }
                    }
                }

                if (target != null && target.Parent != null)
                {
                    Point2D p = target.Parent.ToCoordinateSystem(source.Parent, target.X + X, target.Y + Y);
                    result.X = p.x - (source.X - source.AnimX) ;
                    result.Y = p.y - (source.Y - source.AnimY) ;
                }
                return;
            }
            result.X = X;
            result.Y = Y;
            result.Z = Z;
        }
    }
}

using System;
using System.Collections.Generic;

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
    public class Timeline
    {
        public List<AnimationFrame> Frames = new List<AnimationFrame>();
        public Animation animation;
        public Action<Sprite2D, Vec3> Accessor;

        /// <summary>
        /// Frames의 약어
        /// </summary>
        public List<AnimationFrame> K { get { return Frames; } }

        /// <summary>
        /// 시간값에 해당하는 키 찾기
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public int FindFrameByTime(float time)
        {
            if (Frames.Count == 0 || time < Frames[0].Time + animation.DelayAmount) return -1;
            for (int i = 0; i < Frames.Count - 1; i++)
                if (time >= Frames[i].Time + animation.DelayAmount && time < Frames[i + 1].Time + animation.DelayAmount)
                    return i;
            return Frames.Count - 1;
        }

        /// <summary>
        /// 콜백을 호출하는 키를 추가
        /// </summary>
        public Timeline Callback(float time, Action callback)
        {
            Frames.Add(new AnimationFrame
            {
                Time = time,
                Callback = callback
            });
            return this;
        }

        /// <summary>
        /// X, Y. Z 값을 갖는 애니메이션 키 추가
        /// </summary>
        /// <param name="time"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public Timeline Key3(float time, float x, float y, float z, Func<float, float> easing = null)
        {
            Frames.Add(new AnimationFrame
            {
                Time = time,
                X = x,
                Y = y,
                Z = z,
                Easing = easing,
            });
            return this;
        }

        /// <summary>
        /// X, Y 값을 갖는 애니메이션 키 추가
        /// </summary>
        /// <param name="time"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public Timeline Key2(float time, float x, float y, Func<float, float> easing = null)
        {
            Frames.Add(new AnimationFrame
            {
                Time = time,
                X = x,
                Y = y,
                Easing = easing,
            });
            return this;
        }

        /// <summary>
        /// X, Y가 동일하고 1차원인 값을 갖는 애니메이션 키 추가
        /// </summary>
        /// <param name="time"></param>
        /// <param name="x"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public Timeline Key1(float time, float x, Func<float, float> easing = null) { return Key2(time, x, 0, easing); }

        /// <summary>
        /// 이름을 갖는 동적 경로 XY 값을 갖는 애니메이션 키를 추가
        /// </summary>
        /// <param name="time"></param>
        /// <param name="name"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="easing"></param>
        /// <returns></returns>
        public Timeline TargetKey(float time, String name, float x = 0, float y = 0, Func<float, float> easing = null)
        {
            Frames.Add(new AnimationFrame
            {
                Time = time,
                X = x,
                Y = y,
                TargetName = name,
                Easing = easing,
            });
            return this;

        }
        /// <summary>
        /// 타임라인 읽기 끝. Animation 타입을 리턴
        /// </summary>
        /// <returns></returns>
        public Animation End() { return animation; }

        /// <summary>
        /// 애니메이션 전체 시간 계산
        /// </summary>
        /// <returns></returns>
        public float calcDuration()
        {

            if (Frames.Count <= 0) return 0;
            return Frames[Frames.Count - 1].Time;
        }
    }
}

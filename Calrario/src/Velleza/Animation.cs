#define OPENTK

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
    /// <summary>
    /// 애니메이션을 구성하는 타임라인 클래스
    /// </summary>
    public class Animation : Sprite2D
    {
        public bool RemoveOnComplete = false;
        public bool HideOnComplete = false;
        public bool ShowOnComplete = false;

        public bool OnlyVisible = false;
        public bool OnlyHidden = false;
        public bool OnShow = false;
        public bool VisibleOnShow = false;

        public System.Action<Sprite2D> OnComplete,OnStart, OnRepeat;
        public Action<Sprite2D> OnPlay;

        public static Sprite2D GlobalGuide;
        public Sprite2D Guide;
        public static Animation Current = null;
        public string Interrupt = null;
        public float DelayAmount = 0;
        public bool Yoyo = false;

        public object UserData;

        /// <summary>
        /// Timelines의 약어
        /// </summary>
        public List<Timeline> T { get { return Timelines; } }

        /// <summary>
        /// 애니메이션을 적용 가능 항목을 추가
        /// </summary>
        /// <param name="name">메서드 이름</param>
        /// <param name="action">getter, setter용 람다</param>
        public static void RegisterAccessor(String name, Action<Sprite2D, Vec3> action)
        {
            Accessors[name] = action;
        }
        /// <summary>
        /// 애니메이션을 적용 가능 항목을 추가
        /// </summary>
        /// <param name="name">별칭</param>
        /// <param name="setter">Setter</param>
        public static void RegisterType(String name, Action<Sprite2D, float> setter)
        {
            TimelineTypes[name] = setter;
        }

        public Animation Clone()
        {
            var clone = new Animation
            {
                RemoveOnComplete = RemoveOnComplete,
                HideOnComplete = HideOnComplete,
                ShowOnComplete = ShowOnComplete,
                OnlyVisible = OnlyVisible,
                OnlyHidden = OnlyHidden,
                OnShow = OnShow,
                VisibleOnShow = VisibleOnShow,
                Name = Name,
                _AutoShow = _AutoShow,
                OnComplete = OnComplete,
                OnStart = OnStart,
                OnRepeat = OnRepeat,
                OnInit = OnInit,
                Repeat = Repeat,
                DelayAmount = DelayAmount,
                Interrupt = Interrupt,
                Speed = Speed,
                Guide = Guide
            };
            // Timelines and their keys are copied, and each copy belongs to the clone.
            foreach (Timeline tl in Timelines)
                clone.Timelines.Add(new Timeline { Frames = new List<AnimationFrame>(tl.Frames), Accessor = tl.Accessor, animation = clone });
            return clone;
        }

        /// <summary>
        /// 타임라인을 추가
        /// </summary>
        /// <param name="field">대상 필드</param>
        /// <returns></returns>
        public Timeline AddTimeline(String field)
        {
            if (String.IsNullOrEmpty(field)) return null;

            System.Action<Sprite2D, Vec3> accessor;
            Accessors.TryGetValue(field, out accessor);
            Timeline tl = new Timeline
            {
                Accessor = accessor,
                animation = this
            };
            Timelines.Add(tl);
            return tl;
        }

        /// <summary>
        /// 콜백을 호출하는 타임라인을 추가
        /// </summary>
        /// <param name="time">시각</param>
        /// <param name="callback">콜백</param>
        /// <returns></returns>
        public Animation Call(float time, Action callback)
        {
            Timeline timeline = new Timeline { animation = this };
            Timelines.Add(timeline);
            timeline.Callback(time, callback);
            return this;
        }

        /// <summary>
        /// AddTimeline("Position")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline Position() { return AddTimeline("Position"); }
        /// <summary>
        /// AddTimeline("AnimPosition")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimPosition() { return AddTimeline("AnimPosition"); }
        /// <summary>
        /// AddTimeline("AnimPositionZ")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimPositionZ() { return AddTimeline("AnimPositionZ"); }
        /// <summary>
        /// AddTimeline("Scale")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline Scale() { return AddTimeline("Scale"); }
        /// <summary>
        /// AddTimeline("AnimScale")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimScale() { return AddTimeline("AnimScale"); }
        /// <summary>
        /// AddTimeline("Alpha")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline Alpha() { return AddTimeline("Alpha"); }
        /// <summary>
        /// AddTimeline("AnimAlpha")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimAlpha() { return AddTimeline("AnimAlpha"); }
        /// <summary>
        /// AddTimeline("RotationZ")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline RotationZ() { return AddTimeline("RotationZ"); }
        /// <summary>
        /// AddTimeline("RotationX")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline RotationX() { return AddTimeline("RotationX"); }
        /// <summary>
        /// AddTimeline("RotationY")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline RotationY() { return AddTimeline("RotationY"); }
        /// <summary>
        /// AddTimeline("AnimRotation")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimRotation() { return AddTimeline("AnimRotation"); }
        /// <summary>
        /// AddTimeline("AnimRotationX")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimRotationX() { return AddTimeline("AnimRotationX"); }
        /// <summary>
        /// AddTimeline("AnimRotationY")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimRotationY() { return AddTimeline("AnimRotationY"); }
        /// <summary>
        /// AddTimeline("AnimRotationZ")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline AnimRotationZ() { return AddTimeline("AnimRotationZ"); }
        /// <summary>
        /// AddTimeline("Width")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline Width() { return AddTimeline("Width"); }
        /// <summary>
        /// AddTimeline("Height")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline Height() { return AddTimeline("Height"); }
        /// <summary>
        /// AddTimeline("Size")의 약어
        /// </summary>
        /// <returns></returns>
        public Timeline Size() { return AddTimeline("Size"); }

        /// <summary>
        /// 애니메이션 실행
        /// </summary>
        /// <param name="sprite">대상</param>
        /// <param name="completeHandler">완료시 콜백</param> 
        public Animation Play(Sprite2D sprite, Action completeHandler = null, float speed = 1f, bool queue = false, object userData = null)
        {
            if (sprite != null)
            {
                if (Interrupt != null)
                {
                    List<AnimationBehaviour> list = new List<AnimationBehaviour>();
                    for (Behaviour node = sprite.FirstBehaviour; node != null; node = node.Next)
                        if (node != null && node is AnimationBehaviour ab && ab.IsRunning() && ab.animation != null && ab.animation.Name != null)
                            if (Interrupt == "" || Interrupt =="*" || Interrupt.Contains(ab.animation.Name))
                                list.Add(ab);

                    foreach (AnimationBehaviour ab in list)
                    {
                        ab.NextAnimation = null;
                        sprite.RemoveBehaviour(ab);
                    }
                }

                AnimationBehaviour behaviour = new AnimationBehaviour(this, completeHandler, speed, userData);
                if (queue)
                {
                    AnimationBehaviour b = sprite.GetBehaviour<AnimationBehaviour>();
                    while (b != null)
                    {
                        if (b.NextAnimation == null)
                        {
                            b.NextAnimation = behaviour;
                            return this;
                        }
                        b = b.NextAnimation;
                    }
                }
                sprite.AddBehaviour(behaviour);
            }
            return this;
        }
        /// <summary>
        /// 애니메이션 완료시 스프라이트를 제거하도록 설정
        /// </summary>
        /// <returns></returns>
        public Animation Remove() { RemoveOnComplete = true; return this; }
        /// <summary>
        /// 애니메이션 완료시 스프라이트 숨김 설정
        /// </summary>
        /// <returns></returns>
        public Animation Hide() { HideOnComplete = true; return this; }

        /// <summary>
        /// 자동으로 화면에 보이도록 설정
        /// </summary>
        /// <returns></returns>
        public Animation AutoShow(bool value) { _AutoShow = value; return this; }

        public bool _AutoShow = true;
        public bool Enabled = true;

        /// <summary>
        /// 딜레이 설정
        /// </summary>
        /// <param name="delay">딜레이 지연 시간</param>
        /// <returns></returns>
        public Animation Delay(float delay) { DelayAmount = delay; return this; }



        /// <summary>
        /// 재생 속도
        /// </summary>
        public float Speed = 1f;

        public List<Timeline> Timelines = new List<Timeline>();
        public int Repeat = 1;


        /// <summary>
        /// 애니메이션 전체 시간 계산
        /// </summary>
        /// <returns></returns>
        public float Duration(Sprite2D sprite=null)
        {
            if (sprite != null)
            {
                bool skip = (OnlyVisible && !sprite.Visible) || (OnlyHidden && sprite.Visible);
                if (skip) return 0;
            }



            float result = 0;
            foreach (Timeline tl in Timelines)
            {
                float t = tl.calcDuration();
                if (t > result) result = t;
            }
            return result + DelayAmount;
        }

        /// <summary>
        /// 애니메이션 여부 확인
        /// </summary>
        /// <returns></returns>
        public static bool IsAnimating(Sprite2D sprite)
        {
            return sprite.HasBehaviour<AnimationBehaviour>();
        }

        public static Dictionary<String, Action<Sprite2D, Vec3>> Accessors = new Dictionary<String, Action<Sprite2D, Vec3>>
		{
			{"X", (s,v)=>{s.X=v.X;}},
			{"Y", (s,v)=>{s.Y=v.X;}},
			{"Z", (s,v)=>{s.Z=v.X;}},
			{"AnimX", (s,v)=>{s.AnimX=v.X;}},
			{"AnimY", (s,v)=>{s.AnimY=v.X;}},
			{"AnimZ", (s,v)=>{s.AnimZ=v.X * -Stage2D.I.Camera.CurrentZFor2D;}},
            
			{"Position", (s,v)=>{s.X=v.X; s.Y=v.Y;}},
			{"AnimPosition", (s,v)=>{s.AnimX=v.X; s.AnimY=v.Y;}},
			{"Position3", (s,v)=>{s.X=v.X; s.Y=v.Y; s.Z=v.Z * -Stage2D.I.Camera.CurrentZFor2D;}},
			{"AnimPosition3", (s,v)=>{s.AnimX=v.X; s.AnimY=v.Y; s.AnimZ=v.Z * -Stage2D.I.Camera.CurrentZFor2D;}},

			{"RotationZ", (s,v)=>{s.Rotation=v.X;}},
			{"RotationX", (s,v)=>{s.RotationX=v.X;}},
			{"RotationY", (s,v)=>{s.RotationY=v.X;}},
			{"AnimRotationX", (s,v)=>{s.AnimRotationX=v.X;}},
			{"AnimRotationY", (s,v)=>{s.AnimRotationY=v.X;}},
			{"AnimRotationZ", (s,v)=>{s.AnimRotation=v.X;}},

			{"Rotation", (s,v)=>{s.RotationX=v.X; s.RotationY=v.Y;}},
			{"AnimRotation", (s,v)=>{s.AnimRotationX=v.X; s.AnimRotationY=v.Y;}},
			{"Rotation3", (s,v)=>{s.RotationX=v.X; s.RotationY=v.Y; s.Rotation=v.Z;}},
			{"AnimRotation3", (s,v)=>{s.AnimRotationX=v.X; s.AnimRotationY=v.Y; s.AnimRotation=v.Z;}},

			{"Scale", (s,v)=>{s.ScaleX=v.X; s.ScaleY=v.Y;}},
			{"Scale3", (s,v)=>{s.ScaleX=v.X; s.ScaleY=v.Y; s.ScaleZ=v.Z;}},
			{"AnimScale", (s,v)=>{s.AnimScaleX=v.X; s.AnimScaleY=v.Y;}},
			{"Alpha", (s,v)=>{s.Alpha=v.X;}},
			{"AnimAlpha", (s,v)=>{s.AnimAlpha=v.X;}},
			{"Width", (s,v)=>{ if (s is UISprite) ((UISprite)s).Width=v.X;}},
			{"Height", (s,v)=>{ if (s is UISprite) ((UISprite)s).Height=v.X;}},
			{"Size", (s,v)=>{if (s is UISprite) { UISprite us=((UISprite)s); us.Width=v.X;us.Height=v.Y; }}},
		};

        static Dictionary<String, Action<Sprite2D, float>> TimelineTypes = new Dictionary<String, Action<Sprite2D, float>>();
    }

    public class TimelinePlayer
    {
        public Timeline Timeline;
        public int Index;
        public Vec3 StartValue, EndValue, CurrentValue;
        public Sprite2D Target;
        private float _Time;
        AnimationFrame Frame1, Frame2;
        public bool Completed;
        public bool Reverse;

        public void Prepare(Sprite2D target, Timeline timeline, bool reverse)
        {
            Target = target;
            this.Timeline = timeline;
            _Time = 0;
            Index = -1;
            Completed = false;

            Reverse = reverse;
        }

        public float Time
        {
            get { return _Time; }
            set
            {
                _Time = value;
                int prev = Index;
                Index = Timeline.FindFrameByTime(value);
                if (Index == -1) { return; }

                if (Index != prev)
                {
                    Frame1 = Timeline.Frames[Index];
                    if (Index < Timeline.Frames.Count - 1)
                        Frame2 = Timeline.Frames[Index + 1];
                    else
                        Frame2 = Frame1;

                    if (Frame1.Callback != null) { Frame1.Callback(); return; }
                    Frame1.Prepare(Target, ref StartValue);
                    Frame2.Prepare(Target, ref EndValue);
                }

                if (Frame1 == Frame2)
                {
                    CurrentValue = StartValue;
                    Completed = true;
                }
                else
                {
                    value -= Timeline.animation.DelayAmount;

                    if (value<0) { return; }
                    float t = Mathf.Clamp((value - Frame1.Time) / (Frame2.Time - Frame1.Time), 0.0f, 1.0f);
                    float blend = Frame2.Easing != null ? Frame2.Easing(t) : t;

                    if (Frame2.IsBezier) //베지어 곡선
                    {
                        float a = blend;
                        float t1 = Frame2.CX;
                        float t2 = Frame2.CY;
                        float b = 1.0f - a;
                        float c = b * b;
                        float d = 2.0f * b * a;
                        float e = a * a;
                        CurrentValue.X = c * StartValue.X + d * t1 + e * EndValue.X;
                        CurrentValue.Y = c * StartValue.Y + d * t2 + e * EndValue.Y;
                        CurrentValue.Z = c * StartValue.Z + d * t1 + e * EndValue.Z;
                    }
                    else //일반 선형 보간
                        CurrentValue = StartValue + (EndValue - StartValue) * blend;
                }

                if (Target != null)
                {
                    if (Timeline.animation._AutoShow == true)
                        Target.setFlags(Sprite2DFlags.VISIBLE);
                    if (Timeline.Accessor != null)
                        Timeline.Accessor(Target, CurrentValue);
                }
            }
        }
    }

    public class AnimationPlayer
    {
        static AnimationPlayer Cache;
        AnimationPlayer Next;

        public static AnimationPlayer Get()
        {
            AnimationPlayer ap = Cache;
            if (ap != null)
            {
                Cache = Cache.Next;
                return ap;
            }
            return new AnimationPlayer();
        }
        public static void Release(AnimationPlayer ap)
        {
            if (ap != null)
            {
                ap._Target = null;
                ap._Animation = null;
                ap.Next = Cache;
                Cache = ap;
            }
        }

        Animation _Animation;
        float _Time;
        Sprite2D _Target;

        public bool Completed
        {
            get
            {
                for (int i = 0; i < Players.Count; i++)
                    if (!Players[i].Completed)
                        return false;
                return true;
            }
        }
        public void Prepare(bool reverse = false)
        {
            if (_Target != null && _Animation != null)
            {
                int count = _Animation.Timelines.Count;
                Players.Clear(false);
                for (int i = 0; i < count; i++)
                {
                    Timeline tl = _Animation.Timelines[i];
                    TimelinePlayer player = Players.Add();
                    player.Prepare(_Target, tl, reverse);
                }
            }
        }
        Bag<TimelinePlayer> Players = new Bag<TimelinePlayer>(16);

        public Animation Animation
        {
            get { return _Animation; }
            set
            {
                _Animation = value;
                Prepare(false);
            }
        }
        public Sprite2D Target
        {
            get { return _Target; }
            set
            {
                if (value != _Target)
                {
                    _Target = value;
                    Prepare(false);
                }
            }
        }
        public float Time
        {
            get { return _Time; }
            set
            {
                _Time = value;
                if (_Animation != null && _Target != null)
                {
                    for (int i = 0; i < Players.Count; i++)
                        Players[i].Time = value;
                }
            }
        }
    }
}

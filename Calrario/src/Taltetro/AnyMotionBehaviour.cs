/*
 * Drives the parent sprite's animated scale, position, rotation and alpha every frame from sine
 * waves in degrees, after an optional delay and for an optional duration. Start phases left at
 * float.MaxValue get a random value in Init, so several copies move out of step.
 */
using System;
using Velleza;

namespace Taltetro {
	public class AnyMotionBehaviour : Behaviour {
		public float ScaleStart = float.MaxValue;
		public float ScaleSpeed =  0;
		public float ScaleSize  =  0;
		public float RotationSpeed =  0;
		public float MoveStart = float.MaxValue;
		public float MoveSpeed = 0;
		public float MoveDirection = Velleza.Util.Random.Float( 0.0f, 360 );
		public float MoveSize = 0;
		public float AlphaSpeed = 0;
		public float AlphaSize = 0;
		public float Delay = 0;
		public float Duration = 0;

		public override void Init() {
			base.Init();
			// float.MaxValue marks a start phase as unset, so an explicitly assigned phase is
			// kept.
			if( ScaleStart == float.MaxValue) ScaleStart = Velleza.Util.Random.Float( 0, 360 );
			if( MoveStart  == float.MaxValue) MoveStart  = Velleza.Util.Random.Float( 0, 360 );
		}

		public override bool Update( float time ) {
			if( time < Delay ) {	
				return true;
			}

			// A positive duration ends the behaviour, and Update returns false once that long has
			// passed after the delay; zero keeps it running.
			if( Duration > 0 && time - Delay > Duration ) {
				return false;
			}

			Parent.AnimScale  = Mathf.SinDeg( time * (this.ScaleSpeed)  + this.ScaleStart ) * this.ScaleSize;
			// Rotation grows by a fixed step per call, not by elapsed time.
			Parent.Rotation  += this.RotationSpeed;
			// MoveDirection sets the axis of a back-and-forth line, e.g. 90 moves only along X and
			// 0 only along Y.
			Parent.AnimX      = Mathf.SinDeg( this.MoveDirection ) * Mathf.SinDeg( time * this.MoveSpeed + this.MoveStart ) * this.MoveSize;
			Parent.AnimY      = Mathf.CosDeg( this.MoveDirection ) * Mathf.SinDeg( time * this.MoveSpeed + this.MoveStart ) * this.MoveSize;
			// Alpha offset swings between 0 and -AlphaSize, e.g. size 1 gives a range of -1 to 0.
			Parent.AnimAlpha = - ( Mathf.SinDeg( time * this.AlphaSpeed ) * this.AlphaSize / 2 + this.AlphaSize / 2 );
			return true;
		}
	}
}

/*
 * Marks the connection unstable when a sent packet has been pending longer than LatencyThreshold
 * milliseconds, and stable again once none is pending, firing a callback only on each change.
 */
using Calrario.Net;
using Velleza;
using System;

namespace Calrario.Module
{
	public class NetworkQualityModule : UISprite, IBindingContext
	{
		private int _state;
		private const int _stable = 0;
		private const int _unstable = 1;


		public long LatencyThreshold { get; set; }


		public Action<Sprite2D> OnStable, OnUnStable;
		public override void Init()
		{
			base.Init();
			_state = _stable;
			// Starts stable and announces that once.
			OnStable?.Invoke(this);
		}

		public override void UpdateBehaviours(float time, bool isParentVisible)
		{
			base.UpdateBehaviours(time, isParentVisible);
			switch (_state)
			{
				case _stable:
					if (!GameNetwork.PacketSend)
						return;
					// For example, with a threshold of 500, a packet pending for 600 ms switches
					// the state to unstable.
					long latency = Platform.RealTime - GameNetwork.PacketSendAt;
					if (latency > LatencyThreshold)
					{
						_state = _unstable;
						OnUnStable?.Invoke(this);
					}
					break;
				case _unstable:
					if (GameNetwork.PacketSend)
						return;
					OnStable?.Invoke(this);
					_state = _stable;
					break;
			}
		}
	}
}

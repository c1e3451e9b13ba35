/*
 * Switches between a stable and an unstable state each frame, based on how long GameNetwork has
 * had a packet flagged as sent. It raises OnStable or OnUnStable once per transition. Init starts
 * in the stable state and raises OnStable.
 */
using System;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class NetworkQualityModule : UISprite, IBindingContext
    {
        public long LatencyThreshold { get; set; }

        private const int _stable = 0;
        private const int _unstable = 1;
        private int _state;

        public Action<Sprite2D> OnStable;
        public Action<Sprite2D> OnUnStable;

        public override void Init()
        {
            base.Init();
            _state = _stable;
            OnStable?.Invoke(this);
        }

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible);

            switch (_state)
            {
                case _stable:
                    if (GameNetwork.PacketSend)
                    {
                        // Elapsed time since the send, in Platform.RealTime units. For example,
                        // sent at 10000 and now 12500 with a threshold of 2000 gives 2500 > 2000,
                        // so the state turns unstable.
                        long d = Platform.RealTime  - GameNetwork.PacketSendAt;
                        if (d > LatencyThreshold)
                        {
                            _state = _unstable;
                            OnUnStable?.Invoke(this);
                        }
                    }
                    break;
                case _unstable:
                    // Recovery needs only the send flag to clear; elapsed time is not checked
                    // here.
                    if (!GameNetwork.PacketSend)
                    {
                        OnStable?.Invoke(this);
                        _state = _stable;
                    }
                    break;
            }
        }
    }
}

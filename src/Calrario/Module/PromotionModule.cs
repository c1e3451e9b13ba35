/*
 * On Init, consumes pending promotions through the shared PromotionManager and forwards its ready
 * signal to this module's OnReady.
 */
using System;
using System.Timers;
using velleza;
using velleza.binding;
using calrario;
using calrario.model;

namespace Calrario.Module
{
    public class PromotionModule : UISprite, IBindingContext
    {
        public Action<Sprite2D> OnReady;

        public override void Init() {
            base.Init();
            Consume();
            // Assigned after Consume, replacing any earlier handler, so only the latest module
            // receives the signal.
            PromotionManager.OnReady = () => {
                OnReady?.Invoke(this);
            };
        }

        public void Consume() {
            PromotionManager.Consume();
        }
    }
}

using System;
using velleza.behaviour;

namespace gin.table {
    public class CardFlipBehaviour : Behaviour {
        public override bool update(float time) {
            var card = parent as Card;
            card.Closed = Math.Cos(card.RotationY * Math.PI / 180) < 0;
            return true;
        }
    }
}

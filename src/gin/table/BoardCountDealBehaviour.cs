using System;
using calrario.model;
using gin.model;
using velleza.behaviour;

namespace gin.table {
    public class BoardCountDealBehaviour : Behaviour {
        const int DealtCards = 20;

        public override bool update(float time) {
            var model = GlobalModel.tableModel as GinTableModel;
            int dealt = time < 800 ? 0 : Math.Min(DealtCards, (int)((time - 800) / 300) + 1);
            int upcard = time < 8000 ? 1 : 0;
            (parent as TableScene).SetBoardCount(model.getBoardCardCount() + DealtCards - dealt + upcard);
            return time < 8000;
        }
    }
}

using calrario.model;
using velleza;
using velleza.binding;

namespace gin.ui
{
    public class LevelBar : UISprite, IBindingContext
    {
        public Binding Level = new Binding(GlobalModel.myLevelId);

        public Binding Percent = new Binding(GlobalModel.levelPercent);

        public void UpdateLevel()
        {
            Level.Value = GlobalModel.myLevelId;
            Percent.Value = GlobalModel.levelPercent;
        }
    }
}

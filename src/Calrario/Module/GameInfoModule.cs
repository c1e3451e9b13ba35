/*
 * Exposes a binding of the GameInfo type to views that bind against it.
 */
using velleza;
using velleza.binding;


namespace Calrario.Module
{
    public class GameInfoModule : UISprite, IBindingContext
    {
        #region Bindings

        public Binding GameInfo = new Binding(typeof(GameInfo));

        #endregion
    }
}

/*
 * Holds one NotificationInfo binding, initially null, which SetInfo replaces with the given
 * Dynamic value.
 */
using velleza;
using velleza.binding;
using velleza.layout;

namespace Calrario.Module
{
    public class NotificationModule : Group2D, IBindingContext
    {
        public Binding NotificationInfo = new Binding(null);

        public void SetInfo(Dynamic param)
        {
            NotificationInfo.Value = param;
        }
    }
}

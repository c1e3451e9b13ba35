/*
 * Avatar list module that runs the inherited list setup and avatar fetch unchanged.
 */
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class AvatarList : AvatarShowModule
    {
        public override void Init()
        {
            base.Init();
        }
    }

}

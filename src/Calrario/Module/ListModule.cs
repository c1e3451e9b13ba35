/*
 * Base for modules that render a list from a template into a container sprite.
 */
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class ListModule : UISprite, IBindingContext
    {
        public string Xml { get; set; } = null;

        public ListBinding ListBinding;
        public Sprite2D Container;
        
        /// <summary>
        /// Creates the ListBinding only when both Container and Xml are set; otherwise ListBinding
        /// stays as it was (null by default), which subclasses check for.
        /// </summary>
        internal void SetupListBinding(string tags = null)
        {
            if (Container != null && Xml != null)
            {
                ListBinding = new ListBinding(tags)
                {
                    Container = Container,
                    XmlPath = Xml
                };
            }
        }
    }
}

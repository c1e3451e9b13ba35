/*
 * Base type for scene transitions; its Run does nothing.
 */
namespace velleza
{
    public class SceneTransition
    {
        public virtual void Run(Scene2D from, Scene2D to)
        {
        }
    }
}

/*
 * Base for a game's lifecycle hooks; every method here is an empty virtual, and BackPressed
 * returns false.
 */
namespace velleza
{
	public class Game
	{
		public virtual void Init() { }
		public virtual void Begin() { }
		public virtual void Resize() { }
		public virtual void Update() { }
		public virtual void Render() { }
		public virtual void Pause() { }
		public virtual void Resume() { }
		public virtual bool BackPressed() {return false;}

	}
}

/*
 * Base for named commands that Context creates or registers and then runs; subclasses override
 * Handle, which does nothing here.
 */
namespace velleza
{
	public class Command
	{
		public new Context ctx;
		public string CommandName;

		public T instanceOf<T>()
		{
			return Context.singleton<T>();
		}

		public T instanceByName<T>( string name )
		{
			return Context.singletonByName<T>( name );
		}

		public virtual void Handle( object sender, object args )
		{
		}
	}
}

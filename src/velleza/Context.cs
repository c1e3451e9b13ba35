/*
 * Static registry that maps names to shared Command instances and to singleton objects. A command
 * missing from the map is created by reflection from defaultPackage plus the name, when
 * defaultPackage is set, and then cached. One instance therefore serves every later execution of
 * that name.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace velleza
{
	public class Context
	{
		public static String defaultPackage;
        private static Map<String, Command> _commandMap = new Map<String, Command>();
        private static Map<String, Object> _singletonMap = new Map<String, Object>();

        private static Command getCommand( String name ) 
        {
        	Command cmd = _commandMap[ name ];
            if (cmd == null && defaultPackage != null) {
            	// A null assembly name resolves the type in the currently executing assembly.
            	var handle = Activator.CreateInstance(null, defaultPackage + name);
            	if (handle != null) 
            	{
            		cmd = handle.Unwrap() as Command;
            		if (cmd != null) { cmd.CommandName = name; _commandMap[name] = cmd; }
            	}
            }
            return cmd;
        }

    	public static void execute( String name, object sender = null, object args = null ) 
    	{
        	var cmd = getCommand( name );
        	if (cmd != null) {
        		cmd.Handle(sender, args);
        	}
    	}

    	public static void executeLater( String name, int ms, object sender = null, object args = null ) 
    	{
        	Timer.delay(()=> {
        		execute( name, sender, args );
        	}, ms);
    	}

        public static void registerCommand<T>( String name )
        {
            // Unlike commands created by name, registered ones don't get CommandName set.
            var cmd = Activator.CreateInstance(typeof(T)) as Command;
            if ( cmd != null ) _commandMap[ name ] = cmd;
        }

    	public static void setSingletonInstance( object instance, bool clear = false ) 
    	{
    		// Keyed by the runtime type's full name, so singleton<T> for a base type won't find an
    		// instance of a derived class.
    		var type = instance.GetType();
    		if ( clear ) { _singletonMap.Remove( type.FullName ); return; }
        	_singletonMap[type.FullName] = instance;
    	}

    	public static T singleton<T>() 
    	{
    		return singletonByName<T>( typeof(T).FullName );
    	}

    	public static void setSingletonInstanceByName( object instance, string name, bool clear = false ) 
    	{
    		if ( clear ) { _singletonMap.Remove( name ); return; }
        	_singletonMap[name] = instance;
    	}

    	public static T singletonByName<T>( string name ) 
    	{
        	if ( !_singletonMap.ContainsKey( name ) ) return default(T);
        	// Returns default(T) when the name is absent; a stored object of another type throws
        	// on the cast.
        	return (T)_singletonMap[name];
    	}

	}
}

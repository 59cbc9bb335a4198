/*
 * Base for components whose properties and methods are described by maps that subclasses supply.
 */
namespace Evtero
{
    public abstract class ReflectComponent
    {
        public PropertyMap PropertyMap { get { return GetPropertyMap(); } }

		public MethodMap MethodMap { get { return GetMethodMap(); } }

        protected virtual void RegisterMethods(MethodMap methodMap)
	    {
	    }

	    protected virtual MethodMap GetMethodMap()
	    {
		    // Without an override, MethodMap is null.
		    return null;
	    }

	    protected static MethodMap CreateMethodMap<T>() where T : ReflectComponent, new()
	    {
		    var methodMap = new MethodMap();
		    // A throwaway T is built with its parameterless constructor only to run its
		    // registration against the new map.
		    new T().RegisterMethods(methodMap);
		    return methodMap;
	    }

        protected abstract void RegisterProperties(PropertyMap propertyMap);

        protected abstract PropertyMap GetPropertyMap();

        protected static PropertyMap CreatePropertyMap<T>() where T : ReflectComponent, new()
        {
            var propertyMap = new PropertyMap(typeof(T));
            new T().RegisterProperties(propertyMap);
            return propertyMap;
        }
    }
}

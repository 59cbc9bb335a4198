/*
 * Holders are added with Register and looked up by name, either typed or untyped.
 */
namespace Evtero
{
	using System;
	using System.Collections.Generic;

    // Property map stores all property definitions of a given class.
    public class PropertyMap
    {
        internal PropertyMap(Type type)
        {
            this.type = type;
        }

        public Type Type { get { return type; } }

        public bool ContainsProperty(string name)
        {
            return dictionary.ContainsKey(name);
        }

        public IPropertyHolder<U> GetPropertyHolder<U>(string name)
        {
            IPropertyHolder holder;
            dictionary.TryGetValue(name, out holder);
            // Yields null both when the name is missing and when the holder's value type is not U.
            return holder as IPropertyHolder<U>;
        }

        public IPropertyHolder GetPropertyHolder(string name)
        {
            IPropertyHolder holder;
            dictionary.TryGetValue(name, out holder);
            return holder;
        }

        // Iteration
        public IEnumerable<string> PropertyList { get { return dictionary.Keys; } }

        /// <summary>
        /// Hands out the dictionary itself, so later registrations show up; its enumeration order
        /// is not guaranteed.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IPropertyHolder>> PropertyHolders { get { return dictionary; } }

        // Population
        public void Register<T, U>(string name, Action<T, U> setter, Func<T, U> getter, U defaultValue = default(U)) 
							  where T : ReflectComponent
        {
            // Dictionary.Add throws ArgumentException for a name already registered, so each name
            // can be registered once.
            dictionary.Add(name, new PropertyHolder<T, U>(setter, getter, defaultValue));
        }

        Type type;
        Dictionary<string, IPropertyHolder> dictionary = new Dictionary<string, IPropertyHolder>(); 
    }
}

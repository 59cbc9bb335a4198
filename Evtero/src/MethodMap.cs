using System;
using System.Collections.Generic;

namespace Evtero
{
    /// <summary>
    /// The methods of a component class that can be called by name.
    /// </summary>
    public class MethodMap
    {
        public void Register<T>(string name, Action<T> action) where T : ReflectComponent
        {
            _methods.Add(name, new MethodHolder<T>(action));
        }

        public void Register<T, P1>(string name, Action<T, P1> action) where T : ReflectComponent
        {
            _methods.Add(name, new MethodHolder1<T, P1>(action));
        }

        public void Register<T, P1, P2>(string name, Action<T, P1, P2> action) where T : ReflectComponent
        {
            _methods.Add(name, new MethodHolder2<T, P1, P2>(action));
        }

        /// <summary>
        /// Null when no method has the name.
        /// </summary>
        public IMethodHolder GetMethodHolder(string name)
        {
            IMethodHolder holder;
            _methods.TryGetValue(name, out holder);
            return holder;
        }

        readonly Dictionary<string, IMethodHolder> _methods = new Dictionary<string, IMethodHolder>();
    }
}

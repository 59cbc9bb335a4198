/*
 * Wraps typed delegates that call a method on a ReflectComponent subclass with zero, one or two
 * arguments, so they can be invoked through the untyped interface with an object array or through
 * the typed overloads. Each Invoke casts the instance to T, which throws InvalidCastException for
 * any other type.
 */
namespace Evtero
{
    using System;

	public class MethodHolder<T> : IMethodHolder where T : ReflectComponent
	{
        public MethodHolder(Action<T> action)
        {
            this.action = action;
        }

        // IMethodHolder
        public int ParametersCount { get { return 0; } }

        public Type this[int index] { get { return null; } }

        /// <summary>
        /// The parameters array is ignored.
        /// </summary>
        public void Invoke(ReflectComponent instance, params object[] parameters)
        {
            action((T)instance);
        }

        readonly Action<T> action;
	}

    // ------ //

	public class MethodHolder1<T, P1> : IMethodHolder1<P1> where T : ReflectComponent
	{
        public MethodHolder1(Action<T, P1> action)
        {
            this.action = action;
        }

        // IMethodHolder
        public int ParametersCount { get { return 1; } }

        /// <summary>
        /// Positions are counted from 1: index 1 gives P1, and 0 or any other index gives null.
        /// </summary>
        public Type this[int index] { get { return index == 1 ? typeof(P1) : null; } }

        public void Invoke(ReflectComponent instance, params object[] parameters)
        {
            // The array must hold at least one element whose value casts to P1; otherwise the
            // index or the cast throws.
            action((T)instance, (P1)parameters[0]);
        }

        // IMethodHolder1
        public void Invoke(ReflectComponent instance, P1 param1)
        {
            action((T)instance, param1);
        }

        readonly Action<T, P1> action;
	}

    // ------ //

	public class MethodHolder2<T, P1, P2> : IMethodHolder2<P1, P2> where T : ReflectComponent
	{
        public MethodHolder2(Action<T, P1, P2> action)
        {
            this.action = action;
        }

        // IMethodHolder
        public int ParametersCount { get { return 2; } }

        public Type this[int index] { get { return index == 1 ? typeof(P1) : (index == 2 ? typeof(P2) : null); } }

        public void Invoke(ReflectComponent instance, params object[] parameters)
        {
            // Expects parameters[0] and parameters[1] in P1, P2 order, matching indexes 1 and 2 of
            // the indexer.
            action((T)instance, (P1)parameters[0], (P2)parameters[1]);
        }

        // IMethodHolder2
        public void Invoke(ReflectComponent instance, P1 param1, P2 param2)
        {
            action((T)instance, param1, param2);
        }

        readonly Action<T, P1, P2> action;
	}
}

using System;
using System.Reflection;
using System.Threading.Tasks;

namespace AppTests
{
    /// <summary>
    /// A test's own implementation of an interface: every call goes to the handler; a plain value it
    /// returns for a Task result is wrapped in a completed task, and null stands for the default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Func<MethodInfo, object[], object> _handler;

        public static T Of(Func<MethodInfo, object[], object> handler)
        {
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._handler = handler;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var value = _handler(method, args);
            var type = method.ReturnType;
            if (value is Task)
            {
                return value;
            }
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var inner = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod("FromResult").MakeGenericMethod(inner).Invoke(null, new[] { value ?? Default(inner) });
            }
            return value ?? Default(type);
        }

        private static object Default(Type type)
        {
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

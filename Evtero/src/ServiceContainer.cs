/*
 * Holds one creator per type and builds services lazily: the first GetService runs the creator and
 * caches the result, later calls return the cached object, and CreateService builds a new one each
 * time. Every dictionary access takes the same lock.
 */
using System;
using System.Collections.Generic;

namespace Evtero
{
    public class ServiceContainer
    {
        public void AddService<T>(Func<object> creator)
        {
            AddService(typeof(T), creator);            
        }

        public void AddService(Type type, Func<object> creator)
        {
            lock (lockObject)
            {
                // A second registration for the same type is ignored; the first creator stays.
                if (!dictionary.ContainsKey(type))
                {
                    dictionary.Add(type, Tuple.Create<object, Func<object>>(null, creator));
                }
            }
        }

        public object GetService(Type type)
        {
            object service = null;

            lock (lockObject)
            {
                Tuple<object, Func<object>> item = null;
                dictionary.TryGetValue(type, out item);

                if (item != null)
                {
                    // A null result is not cached, so the creator runs again on the next call; it
                    // runs while the lock is held, so other callers wait for it.
                    if (item.Item1 == null)
                    {
                        var creator = item.Item2;
                        dictionary.Remove(type);
                        item = Tuple.Create<object, Func<object>>(creator(), creator);
                        dictionary.Add(type, item);
                    }
                    service = item.Item1;
                }
            }

            return service;
        }

        public T GetService<T>() where T : class
        {
            return GetService(typeof(T)) as T;
        }

        public object CreateService(Type type)
        {
            Tuple<object, Func<object>> item = null;
            lock (lockObject)
            {
                dictionary.TryGetValue(type, out item);
            }
            // The creator runs outside the lock and its result is not stored.
            return item != null ? item.Item2() : null;
        }

        public T CreateService<T>() where T : class
        {
            return CreateService(typeof(T)) as T;
        }

        public void RemoveService<T>()
        {
            RemoveService(typeof(T));
        }

        public void RemoveService(Type type)
        {
            lock (lockObject)
            {
                // Drops both the creator and any cached instance.
                dictionary.Remove(type);
            }
        }

        object lockObject = new object();
        Dictionary<Type, Tuple<object, Func<object>>> dictionary = new Dictionary<Type, Tuple<object, Func<object>>>();
    }
}

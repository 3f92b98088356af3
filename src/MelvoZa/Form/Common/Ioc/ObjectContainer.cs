using System;
using System.Collections.Concurrent;

namespace MelvoZa.Form.Common.Ioc
{
    /// <summary>
    /// Builds concrete classes through their public parameterless constructor and keeps one
    /// instance per type for the life of the process.
    /// </summary>
    public static class ObjectContainer
    {
        private static readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();
        private static readonly object _lock = new object();

        public static T Resolve<T>() where T : class
        {
            object instance;
            if (!_instances.TryGetValue(typeof(T), out instance))
            {
                // Monitor is re-entrant, so constructors may resolve other types on this thread.
                lock (_lock)
                {
                    if (!_instances.TryGetValue(typeof(T), out instance))
                    {
                        instance = Activator.CreateInstance<T>();
                        _instances[typeof(T)] = instance;
                    }
                }
            }
            return (T)instance;
        }
    }
}

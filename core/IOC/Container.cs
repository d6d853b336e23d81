using System;
using System.Collections.Concurrent;

namespace EnCore.IOC
{
    /// <summary>
    /// Holds the services that the modules register, one per service type; a later registration
    /// replaces an earlier one.
    /// </summary>
    public static class Container
    {
        private static readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();

        public static void Register<TService>(TService instance) where TService : class
        {
            _factories[typeof(TService)] = () => instance;
        }

        /// <summary>
        /// Each resolution calls the factory again.
        /// </summary>
        public static void Register<TService>(Func<TService> factory) where TService : class
        {
            _factories[typeof(TService)] = factory;
        }

        public static TService Resolve<TService>() where TService : class
        {
            if (!_factories.TryGetValue(typeof(TService), out var factory))
                throw new InvalidOperationException($"No {typeof(TService).Name} is registered: register one in a Module.");
            return (TService)factory();
        }
    }
}

// Stand-in for FreshMvvm: the FreshIOC container, registration by instance and resolution.
using System;
using System.Collections.Concurrent;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        void Register<RegisterType>(RegisterType instance) where RegisterType : class;
        ResolveType Resolve<ResolveType>() where ResolveType : class;
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container { get; } = new Ioc();

        class Ioc : IFreshIOC
        {
            readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

            public void Register<RegisterType>(RegisterType instance) where RegisterType : class => _instances[typeof(RegisterType)] = instance;

            /// <summary>
            /// An unregistered type throws InvalidOperationException in this stub. FreshIOC can
            /// build an unregistered concrete class itself.
            /// </summary>
            public ResolveType Resolve<ResolveType>() where ResolveType : class =>
                _instances.TryGetValue(typeof(ResolveType), out var instance)
                    ? (ResolveType)instance
                    : throw new InvalidOperationException("Unable to resolve type: " + typeof(ResolveType).FullName);
        }
    }
}

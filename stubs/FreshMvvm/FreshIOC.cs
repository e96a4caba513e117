// Stand-in for the FreshMvvm package (not served here): only what CyriLio calls.
// The IOC container: registrations by type, and constructor injection for everything it builds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshIOCContainer Container { get; } = new FreshIOCContainer();
    }

    public class FreshIOCContainer
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        /// <summary>One TImplementation, built on the first Resolve, answers every later Resolve of TInterface.</summary>
        public void Register<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface
        {
            var single = new Lazy<object>(() => Create(typeof(TImplementation), null));
            lock (_registrations) _registrations[typeof(TInterface)] = () => single.Value;
        }

        public void Register<TInterface>(TInterface instance) where TInterface : class
        {
            lock (_registrations) _registrations[typeof(TInterface)] = () => instance;
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>A registered type gives its registration; an unregistered concrete class is built anew.</summary>
        public object Resolve(Type type)
        {
            Func<object> registered;
            lock (_registrations) _registrations.TryGetValue(type, out registered);
            if (registered != null) return registered();
            if (IsBuildable(type)) return Create(type, null);
            throw new InvalidOperationException($"FreshIOC: nothing is registered for {type.FullName} and it cannot be built.");
        }

        /// <summary>
        /// Builds <paramref name="type"/> through its public constructor with the most parameters that can all be
        /// supplied; a parameter is supplied by <paramref name="given"/> when that fits its type, else resolved.
        /// </summary>
        internal object Create(Type type, object given)
        {
            var constructor = type.GetConstructors()
                                  .OrderByDescending(c => c.GetParameters().Length)
                                  .FirstOrDefault(c => c.GetParameters().All(p => Fits(p.ParameterType, given) || CanResolve(p.ParameterType)));
            if (constructor == null)
                throw new InvalidOperationException($"FreshIOC: no constructor of {type.FullName} has parameters that can all be resolved.");

            var arguments = constructor.GetParameters()
                                       .Select(p => Fits(p.ParameterType, given) ? given : Resolve(p.ParameterType))
                                       .ToArray();
            return constructor.Invoke(arguments);
        }

        private static bool Fits(Type type, object given) => given != null && type.IsInstanceOfType(given);

        private bool CanResolve(Type type)
        {
            lock (_registrations)
                if (_registrations.ContainsKey(type)) return true;
            return IsBuildable(type)
                   && type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
        }

        private static bool IsBuildable(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
    }
}

// Stand-in for the Stashbox package, which no package registry serves here. It holds only the
// members the program calls, and does their work: it builds each registered type through its
// constructor, resolving every parameter from the registrations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Stashbox
{
    public class StashboxContainer
    {
        private readonly List<RegistrationConfigurator> _registrations = new List<RegistrationConfigurator>();
        private readonly object _lock = new object();

        public void RegisterInstance<T>(T instance)
        {
            RegisterInstanceAs<T>(instance);
        }

        public void RegisterInstanceAs<T>(T instance)
        {
            _registrations.Add(new RegistrationConfigurator(typeof(T), typeof(T)) {Instance = instance});
        }

        public void Register<T>(Action<RegistrationConfigurator> configure = null)
        {
            Register<T, T>(configure);
        }

        public void Register<TFrom, TTo>(Action<RegistrationConfigurator> configure = null) where TTo : TFrom
        {
            var registration = new RegistrationConfigurator(typeof(TFrom), typeof(TTo));
            configure?.Invoke(registration);
            _registrations.Add(registration);
        }

        /// <summary>
        /// Throws, naming the type, when a registration has no constructor whose parameters are
        /// all registered.
        /// </summary>
        public void Validate()
        {
            foreach (var registration in _registrations.Where(r => r.Instance == null))
            {
                if (FindConstructor(registration) == null)
                {
                    throw new InvalidOperationException($"{registration.ImplementationType.FullName} has no constructor whose parameters are all registered.");
                }
            }
        }

        public T Resolve<T>()
        {
            return (T) Resolve(typeof(T), null);
        }

        public T Resolve<T>(object name)
        {
            return (T) Resolve(typeof(T), name);
        }

        private object Resolve(Type type, object name)
        {
            var registration = Find(type, name);
            if (registration == null)
            {
                // Unlike Stashbox, which throws its own ResolutionFailedException for a type it
                // cannot resolve, this stub throws InvalidOperationException.
                throw new InvalidOperationException($"{type.FullName} is not registered{(name == null ? "" : $" under the name {name}")}.");
            }
            lock (_lock)
            {
                if (registration.Instance != null)
                {
                    return registration.Instance;
                }
                var constructor = FindConstructor(registration)
                    ?? throw new InvalidOperationException($"{registration.ImplementationType.FullName} has no constructor whose parameters are all registered.");
                var instance = constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType, null)).ToArray());
                if (registration.IsSingleton)
                {
                    registration.Instance = instance;
                }
                return instance;
            }
        }

        /// <summary>
        /// The latest registration wins, as a later registration replaces an earlier one.
        /// </summary>
        private RegistrationConfigurator Find(Type type, object name)
        {
            return _registrations.LastOrDefault(r => r.ServiceType == type && Equals(r.Name, name));
        }

        /// <summary>
        /// The pinned constructor when there is one, else the one with the most parameters that can
        /// all be resolved.
        /// </summary>
        private ConstructorInfo FindConstructor(RegistrationConfigurator registration)
        {
            return registration.ImplementationType.GetConstructors()
                .Where(c => registration.ConstructorArgumentTypes == null
                            || c.GetParameters().Select(p => p.ParameterType).SequenceEqual(registration.ConstructorArgumentTypes))
                .Where(c => c.GetParameters().All(p => Find(p.ParameterType, null) != null))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
        }
    }

    public class RegistrationConfigurator
    {
        internal RegistrationConfigurator(Type serviceType, Type implementationType)
        {
            ServiceType = serviceType;
            ImplementationType = implementationType;
        }

        internal Type ServiceType { get; }
        internal Type ImplementationType { get; }
        internal object Name { get; private set; }
        internal bool IsSingleton { get; private set; }
        internal Type[] ConstructorArgumentTypes { get; private set; }
        internal object Instance { get; set; }

        public RegistrationConfigurator WithSingletonLifetime()
        {
            IsSingleton = true;
            return this;
        }

        public RegistrationConfigurator WithName(object name)
        {
            Name = name;
            return this;
        }

        public RegistrationConfigurator WithConstructorByArgumentTypes(params Type[] types)
        {
            ConstructorArgumentTypes = types;
            return this;
        }
    }
}

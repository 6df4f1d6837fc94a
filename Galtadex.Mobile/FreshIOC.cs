using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Galtadex.Mobile
{
    /// <summary>
    /// The app-wide container that page models, services and navigation containers are resolved from.
    /// </summary>
    public static class FreshIOC
    {
        public static FreshIOCContainer Container { get; } = new FreshIOCContainer();
    }

    /// <summary>
    /// Holds registered instances and singletons, each under a type and an optional name. A concrete
    /// class that is not registered is built anew on each resolve, through its public constructor with
    /// the most parameters, each parameter resolved from the container.
    /// </summary>
    public class FreshIOCContainer
    {
        private readonly object _padlock = new object();
        private readonly Dictionary<(Type, string), Func<object>> _registrations = new Dictionary<(Type, string), Func<object>>();

        public void Register<TRegister>(TRegister instance) where TRegister : class
        {
            Register(instance, null);
        }

        /// <summary>
        /// A later registration under the same type and name replaces the earlier one.
        /// </summary>
        public void Register<TRegister>(TRegister instance, string name) where TRegister : class
        {
            lock (_padlock)
            {
                _registrations[(typeof(TRegister), name)] = () => instance;
            }
        }

        /// <summary>
        /// Registers a singleton: the implementation is built on the first resolve and kept.
        /// </summary>
        public void Register<TRegister, TImplementation>()
            where TRegister : class
            where TImplementation : class, TRegister
        {
            var singleton = new Lazy<object>(() => Build(typeof(TImplementation)));
            lock (_padlock)
            {
                _registrations[(typeof(TRegister), null)] = () => singleton.Value;
            }
        }

        public TResolve Resolve<TResolve>() where TResolve : class
        {
            return (TResolve)Resolve(typeof(TResolve));
        }

        public TResolve Resolve<TResolve>(string name) where TResolve : class
        {
            return (TResolve)Resolve(typeof(TResolve), name);
        }

        public object Resolve(Type type)
        {
            return Resolve(type, null);
        }

        private object Resolve(Type type, string name)
        {
            Func<object> factory;
            lock (_padlock)
            {
                _registrations.TryGetValue((type, name), out factory);
            }
            if (factory != null)
            {
                return factory();
            }
            if (name != null || type.IsAbstract || type.IsInterface)
            {
                throw new InvalidOperationException("Nothing is registered for " + type.FullName + (name == null ? "" : " named \"" + name + "\""));
            }
            return Build(type);
        }

        private bool CanResolve(Type type)
        {
            lock (_padlock)
            {
                if (_registrations.ContainsKey((type, null)))
                {
                    return true;
                }
            }
            return !type.IsAbstract && !type.IsInterface && !type.IsPrimitive && type != typeof(string)
                && type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
            {
                throw new InvalidOperationException("Unable to build " + type.FullName + ": no constructor whose parameters can all be resolved");
            }
            try
            {
                return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }
        }
    }
}

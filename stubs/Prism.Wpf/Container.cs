/*
 * Stand-in for Prism's container: it builds any class from its public constructor with the most
 * parameters, resolving each parameter in turn, keeps singletons and instances, and remembers the
 * views registered for navigation by their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();

        object Resolve(Type type);

        /// <summary>
        /// The view registered for navigation under this name.
        /// </summary>
        object ResolveView(string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance<T>(T instance);

        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterForNavigation<TView>();
    }

    public class Container : IContainerProvider, IContainerRegistry
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly HashSet<Type> _singletons = new HashSet<Type>();
        private readonly Dictionary<string, Type> _views = new Dictionary<string, Type>();

        public Container()
        {
            _instances[typeof(IContainerProvider)] = this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>()
        {
            _singletons.Add(typeof(T));
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>()
        {
            _views[typeof(TView).Name] = typeof(TView);
            return this;
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (_instances.TryGetValue(type, out var instance))
            {
                return instance;
            }
            var constructor = type.GetConstructors().OrderByDescending(x => x.GetParameters().Length).First();
            instance = constructor.Invoke(constructor.GetParameters().Select(x => Resolve(x.ParameterType)).ToArray());
            if (_singletons.Contains(type))
            {
                _instances[type] = instance;
            }
            return instance;
        }

        public object ResolveView(string name) => Resolve(_views[name]);
    }
}

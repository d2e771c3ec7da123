namespace BravaRex.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The service locator: a type resolves to what was registered for it, else to a new instance
    /// made by its parameterless constructor.
    /// </summary>
    public static class IoC
    {
        static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public static void Register<T>(Func<T> factory) where T : class
        {
            lock (factories)
                factories[typeof(T)] = () => factory();
        }

        public static void Register<T>(T instance) where T : class => Register(() => instance);

        public static void Clear()
        {
            lock (factories)
                factories.Clear();
        }

        public static T Resolve<T>() where T : class
        {
            Func<object> factory;
            lock (factories)
                factories.TryGetValue(typeof(T), out factory);
            return factory != null ? (T)factory() : Activator.CreateInstance<T>();
        }
    }

    /// <summary>
    /// One configuration item given to a library at start-up.
    /// </summary>
    [Serializable]
    public class ConfigurationParameter
    {
        public string LibraryName { get; set; }

        public string ParameterName { get; set; }

        public object ParameterValue { get; set; }
    }
}

// Stand-in for XNA Framework 3.1: GameServiceContainer, the game's services found by type.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>Registers a provider for a service type; a type can be registered once.</summary>
        public void AddService(Type type, object provider)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (provider == null)
                throw new ArgumentNullException("provider");
            if (services.ContainsKey(type))
                throw new ArgumentException("A service of this type is already registered.", "type");
            services.Add(type, provider);
        }

        /// <summary>The provider registered for the type, or null when there is none.</summary>
        public object GetService(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            object provider;
            return services.TryGetValue(type, out provider) ? provider : null;
        }
    }
}

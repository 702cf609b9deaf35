/*
 * Creates instances by looking up the type registered for an object's runtime type, falling back
 * to a default type. Keys are matched against o.GetType(), so only Type keys are ever found, and
 * the chosen type needs a public parameterless constructor. Lookup, Register and Unregister lock
 * on the factory instance.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace Rennora.Utility.Patterns.Creational
{
    public class RegisteredTypeFactory 
    {
        private HybridDictionary register = new HybridDictionary();
        private Type defaultType;

        public RegisteredTypeFactory()
        {}

        public RegisteredTypeFactory(Type defaultType)
        {
            this.defaultType = defaultType;
        }

        public object Create(object o)
        {
            Type type = GetRegisteredType(o);
            // With no match and no default type, CreateInstance receives null and throws.
            return Activator.CreateInstance(type);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected Type GetRegisteredType(object o)
        {
            // see if a type is registered
            Type registeredType = register[o.GetType()] as Type;

            // if not, use the default
            if (registeredType == null)
            {
                registeredType = defaultType;
            }

            return registeredType;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Register(object key, Type type)
        {
            // A repeat registration is ignored; call Unregister first to change a key's type.
            if (register.Contains(key) == false)
            {
                register.Add(key, type);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Unregister(object key)
        {
            if (register.Contains(key))
            {
                register.Remove(key);
            }
        }
    }
}

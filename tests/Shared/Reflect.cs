/*
 * Reads and writes members of any object by name through reflection, public or not, instance or
 * static, so tests can reach a window's internals.
 */
using System;
using System.Reflection;

namespace Tests.Shared
{
    /// <summary>The windows' private fields and handlers, for the tests that work them as a user would.</summary>
    public static class Reflect
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Walks from the runtime type up through its base types, because GetField does not return
        /// private fields declared on a base class; throws MissingFieldException when no type in
        /// the chain has the name.
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any);
                if (f != null)
                    return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, Any).SetValue(target, value);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, Any).Invoke(target, args);
        }
    }
}

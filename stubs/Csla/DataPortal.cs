// Stand-in for CSLA .NET: the data portal, run locally. Objects are created through their
// non-public constructors, and the DataPortal_XYZ / Child_XYZ method is chosen by the criteria's
// runtime type, up the class hierarchy. Exceptions reach the caller unwrapped.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Transactions;
using Csla.Core;

namespace Csla
{
    public static class DataPortal
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static T New<T>()
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }

        public static T Create<T>()
        {
            T obj = New<T>();
            Invoke(obj, "DataPortal_Create", false);
            return obj;
        }

        public static T Fetch<T>()
        {
            T obj = New<T>();
            Invoke(obj, "DataPortal_Fetch");
            return Fetched(obj);
        }

        public static T Fetch<T>(object criteria)
        {
            T obj = New<T>();
            Invoke(obj, "DataPortal_Fetch", true, criteria);
            return Fetched(obj);
        }

        public static void Delete<T>(object criteria)
        {
            Invoke(New<T>(), "DataPortal_Delete", true, criteria);
        }

        /// <summary>Runs the command's DataPortal_Execute and returns the command.</summary>
        public static T Execute<T>(T command)
        {
            Invoke(command, "DataPortal_Execute");
            return command;
        }

        public static T CreateChild<T>()
        {
            T obj = New<T>();
            var target = obj as IPortalTarget;
            if (target != null)
                target.MarkAsChild();
            else
                typeof(T).GetMethod("MarkAsChild", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, null);
            Invoke(obj, "Child_Create", false);
            return obj;
        }

        /// <summary>
        /// Saves one child: a deleted one through Child_DeleteSelf (unless it was never stored), a
        /// new one through Child_Insert, a changed one through Child_Update.
        /// </summary>
        public static void UpdateChild(object child, params object[] parameters)
        {
            var target = (IPortalTarget)child;
            if (target.IsDeleted)
            {
                if (!target.IsNew)
                    Invoke(child, "Child_DeleteSelf", true, parameters);
                target.MarkNew();
            }
            else if (target.IsNew || target.IsDirty)
            {
                Invoke(child, target.IsNew ? "Child_Insert" : "Child_Update", true, parameters);
                target.MarkOld();
            }
        }

        private static T Fetched<T>(T obj)
        {
            var target = obj as IPortalTarget;
            if (target != null)
                target.MarkOld();
            return obj;
        }

        internal static void Invoke(object obj, string name)
        {
            Invoke(obj, name, true);
        }

        /// <summary>
        /// Calls the named method whose parameters fit the arguments: an exact type first, then an
        /// assignable one, then a Nullable of the argument's type. Without arguments, the
        /// parameterless one. A missing method is an error only when required.
        /// </summary>
        private static void Invoke(object obj, string name, bool required, params object[] args)
        {
            MethodInfo method = Find(obj.GetType(), name, args ?? new object[] { null });
            if (method == null)
            {
                if (required)
                    throw new MissingMethodException(obj.GetType().FullName, name);
                return;
            }
            var transactional = (TransactionalAttribute)method.GetCustomAttributes(typeof(TransactionalAttribute), true).FirstOrDefault();
            try
            {
                if (transactional != null && transactional.TransactionType == TransactionalTypes.TransactionScope)
                {
                    using (var scope = new TransactionScope())
                    {
                        method.Invoke(obj, args);
                        scope.Complete();
                    }
                }
                else
                {
                    method.Invoke(obj, args);
                }
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private static MethodInfo Find(Type type, string name, object[] args)
        {
            var candidates = new System.Collections.Generic.List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
                candidates.AddRange(t.GetMethods(Declared).Where(m => m.Name == name && m.GetParameters().Length == args.Length));
            if (args.Length != 1)
                return candidates.FirstOrDefault();
            object arg = args[0];
            Func<Type, bool>[] rules = arg == null
                ? new Func<Type, bool>[] { p => !p.IsValueType || Nullable.GetUnderlyingType(p) != null }
                : new Func<Type, bool>[] { p => p == arg.GetType(), p => p.IsInstanceOfType(arg), p => Nullable.GetUnderlyingType(p) == arg.GetType() };
            foreach (var rule in rules)
            {
                MethodInfo match = candidates.FirstOrDefault(m => rule(m.GetParameters()[0].ParameterType));
                if (match != null)
                    return match;
            }
            return null;
        }
    }
}

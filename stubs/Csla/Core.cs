// Stand-in for CSLA .NET (not served by any registry here): a small working replacement with only
// the members that this repository calls, overrides or reads. This file: the Csla.Core interfaces,
// property metadata, the per-object field store and the value conversions the loaders rely on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;

namespace Csla.Core
{
    public interface IBusinessObject { }

    /// <summary>The state the data portal tracks for an editable object.</summary>
    public interface ITrackStatus
    {
        bool IsNew { get; }
        bool IsDirty { get; }
        bool IsDeleted { get; }
    }

    public interface IEditableBusinessObject : IBusinessObject, ITrackStatus { }
    public interface ISupportUndo { }
    public interface IUndoableObject { }
    public interface INotifyBusy { }
    public interface INotifyUnhandledAsyncException { }

    public interface IPropertyInfo
    {
        string Name { get; }
        Type Type { get; }
        object DefaultValue { get; }
    }

    /// <summary>What the data portal and the lists change on an editable object.</summary>
    internal interface IPortalTarget : ITrackStatus
    {
        bool IsChild { get; }
        void MarkAsChild();
        void MarkOld();
        void MarkNew();
        void MarkDeleted();
    }

    internal static class PropertyName
    {
        /// <summary>The member a property lambda names, through any conversion to object.</summary>
        public static string Of(LambdaExpression lambda)
        {
            Expression body = lambda.Body;
            while (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }

    internal static class ValueCoercion
    {
        /// <summary>
        /// Brings a loaded value to the property's type: null and DBNull become the type's default,
        /// nullable and non-nullable forms convert both ways, integers become enums, dates and text
        /// become SmartDate, and a SmartDate becomes its text ("" when empty).
        /// </summary>
        public static object To(Type target, object value)
        {
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (value == null || value is DBNull)
                return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (type == typeof(SmartDate))
                return value is string ? SmartDate.Parse((string)value) : new SmartDate(Convert.ToDateTime(value, CultureInfo.CurrentCulture));
            if (value is SmartDate)
                return type == typeof(string) ? ((SmartDate)value).Text : To(target, ((SmartDate)value).IsEmpty ? null : (object)((SmartDate)value).Date);
            if (type == typeof(Guid))
                return value is string ? new Guid((string)value) : new Guid((byte[])value);
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>Managed properties kept by name, shared by editable objects and commands.</summary>
    [Serializable]
    public abstract class ManagedObjectBase<T>
    {
        private readonly FieldManager.FieldDataManager _fields = new FieldManager.FieldDataManager();

        protected FieldManager.FieldDataManager FieldManager
        {
            get { return _fields; }
        }

        protected static PropertyInfo<P> RegisterProperty<P>(PropertyInfo<P> info)
        {
            return info;
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Type objectType, PropertyInfo<P> info)
        {
            return info;
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, P>> property)
        {
            return new PropertyInfo<P>(PropertyName.Of(property));
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property)
        {
            return new PropertyInfo<P>(PropertyName.Of(property));
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property, string friendlyName)
        {
            return new PropertyInfo<P>(PropertyName.Of(property), friendlyName);
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property, string friendlyName, P defaultValue)
        {
            return new PropertyInfo<P>(PropertyName.Of(property), friendlyName, defaultValue);
        }

        protected P ReadProperty<P>(PropertyInfo<P> property)
        {
            object value;
            return _fields.TryGet(property.Name, out value) ? (P)value : property.DefaultValue;
        }

        protected void LoadProperty<P>(PropertyInfo<P> property, P value)
        {
            _fields.Set(property.Name, value);
        }

        protected void LoadProperty(IPropertyInfo property, object value)
        {
            _fields.Set(property.Name, ValueCoercion.To(property.Type, value));
        }
    }
}

namespace Csla.Core.FieldManager
{
    /// <summary>The values of one object's managed properties.</summary>
    [Serializable]
    public class FieldDataManager
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>True once the property was loaded or set, not when only its default was read.</summary>
        public bool FieldExists(IPropertyInfo property)
        {
            return _values.ContainsKey(property.Name);
        }

        internal bool TryGet(string name, out object value)
        {
            return _values.TryGetValue(name, out value);
        }

        internal void Set(string name, object value)
        {
            _values[name] = value;
        }
    }
}

namespace Csla
{
    /// <summary>A managed property: its name, friendly name and default ("" for text).</summary>
    [Serializable]
    public class PropertyInfo<T> : Core.IPropertyInfo
    {
        public PropertyInfo(string name) : this(name, name) { }

        public PropertyInfo(string name, string friendlyName) : this(name, friendlyName, typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T)) { }

        public PropertyInfo(string name, string friendlyName, T defaultValue)
        {
            Name = name;
            FriendlyName = friendlyName;
            DefaultValue = defaultValue;
        }

        public string Name { get; private set; }

        public string FriendlyName { get; private set; }

        public T DefaultValue { get; private set; }

        public Type Type
        {
            get { return typeof(T); }
        }

        object Core.IPropertyInfo.DefaultValue
        {
            get { return DefaultValue; }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RunLocalAttribute : Attribute { }

    public enum TransactionalTypes
    {
        Manual,
        TransactionScope
    }

    /// <summary>Runs a data portal method inside a transaction of the given kind.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TransactionalAttribute : Attribute
    {
        public TransactionalAttribute(TransactionalTypes transactionType)
        {
            TransactionType = transactionType;
        }

        public TransactionalTypes TransactionType { get; private set; }
    }
}

// Namespaces the project imports without using a member of them.
namespace Csla.Validation { public static class NamespaceMarker { } }
namespace Csla.Security { public static class NamespaceMarker { } }
namespace Csla.Reflection { public static class NamespaceMarker { } }
namespace Csla.Properties { public static class NamespaceMarker { } }
namespace Csla.Serialization { public static class NamespaceMarker { } }
namespace Csla.Serialization.Mobile { public static class NamespaceMarker { } }
namespace Csla.Server { public static class NamespaceMarker { } }
namespace Csla.Rules.CommonRules { public static class NamespaceMarker { } }
namespace Csla.Rules
{
    /// <summary>The object's business rules. No rule is registered in this project, so checking them does nothing.</summary>
    [Serializable]
    public class BusinessRules
    {
        public void CheckRules() { }
    }
}

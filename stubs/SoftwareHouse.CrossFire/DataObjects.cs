// Stand-in for the host access-control framework: the persisted data-object base with its
// string-keyed value store, object keys, collections and the attributes that describe
// persisted properties.
namespace SoftwareHouse.CrossFire.Common.DataServiceLayer
{
    using System;
    using System.Collections.Generic;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.Core;

    public interface IDataServiceObject
    {
    }

    public interface IDataServiceCollection : IDisposable
    {
        int Count { get; }
        object this[int index] { get; }
        bool LoadContainerOnEnumeration { get; set; }
    }

    /// <summary>Objects answered by a query; with LoadContainerOnEnumeration each item read loads its container.</summary>
    public class DataServiceCollection : IDataServiceCollection
    {
        private readonly List<DataServiceObject> _items;

        public DataServiceCollection(IEnumerable<DataServiceObject> items)
        {
            _items = new List<DataServiceObject>(items);
        }

        public int Count { get { return _items.Count; } }

        public bool LoadContainerOnEnumeration { get; set; }

        public object this[int index]
        {
            get
            {
                DataServiceObject item = _items[index];
                if (LoadContainerOnEnumeration && item.Container == null)
                {
                    item.Initialize(true);
                }
                return item;
            }
        }

        public void Dispose()
        {
            _items.Clear();
        }
    }

    [Serializable]
    public class DataServiceException : Exception
    {
        public DataServiceException(string message) : base(message)
        {
        }
    }

    /// <summary>A persisted object: its values live in a store keyed by property name.</summary>
    [Serializable]
    public abstract class DataServiceObject : IDataServiceObject, IDisposable
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string name]
        {
            get
            {
                object value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
            set { _values[name] = value; }
        }

        internal IEnumerable<string> ValueNames { get { return _values.Keys; } }

        public int ObjectID { get; set; }

        public Type ClassType { get { return GetType(); } }

        public ObjectKey ObjectKey { get { return new ObjectKey(GetType(), ObjectID); } }

        public virtual bool Template
        {
            get { return Get("Template", false); }
            set { this["Template"] = value; }
        }

        /// <summary>Contained objects; null until the object is loaded with its container.</summary>
        public IDataServiceCollection Container { get; set; }

        protected T Get<T>(string name, T unset)
        {
            object value = this[name];
            return value == null ? unset : (T)value;
        }

        protected internal virtual void Initialize(bool loadContainer)
        {
            if (loadContainer)
            {
                Container = ClientServerConnection.Instance.LoadContainer(this);
            }
        }

        protected internal virtual void Validate(IDataServiceObject currentOperator)
        {
        }

        protected internal virtual void Delete()
        {
        }

        public virtual void CopyTo(IDataServiceObject newObject)
        {
        }

        public virtual void Dispose()
        {
            Container = null;
        }

        /// <summary>A detached copy, as a new read from the store gives.</summary>
        internal DataServiceObject Copy()
        {
            DataServiceObject copy = (DataServiceObject)MemberwiseClone();
            copy._values = new Dictionary<string, object>(_values);
            copy.Container = null;
            return copy;
        }
    }
}

namespace SoftwareHouse.CrossFire.Common.Core
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Resources;

    /// <summary>Identifies a persisted object by its class and key values (the ObjectID).</summary>
    [Serializable]
    public class ObjectKey
    {
        public ObjectKey(Type classType, params object[] values)
        {
            ClassType = classType;
            Values = values;
        }

        public Type ClassType { get; private set; }

        public object[] Values { get; private set; }

        public override bool Equals(object obj)
        {
            ObjectKey other = obj as ObjectKey;
            return other != null && other.ClassType == ClassType && other.Values.SequenceEqual(Values);
        }

        public override int GetHashCode()
        {
            return ClassType.GetHashCode() ^ (Values.Length > 0 && Values[0] != null ? Values[0].GetHashCode() : 0);
        }
    }

    /// <summary>Text the host shows, looked up by key in the Properties.Resources of the type's own assembly.</summary>
    public abstract class ResourceTextAttribute : Attribute
    {
        protected ResourceTextAttribute(Type type, string key)
        {
            Type = type;
            Key = key;
        }

        public Type Type { get; private set; }

        public string Key { get; private set; }

        public string Text
        {
            get { return new ResourceManager(Type.Namespace + ".Properties.Resources", Type.Assembly).GetString(Key); }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ClassDescriptionAttribute : ResourceTextAttribute
    {
        public ClassDescriptionAttribute(Type type, string key) : base(type, key)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ToolTipTextAttribute : ResourceTextAttribute
    {
        public ToolTipTextAttribute(Type type, string key) : base(type, key)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PersistentPropertyAttribute : Attribute
    {
        public PersistentPropertyAttribute(string name, DbType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public DbType Type { get; private set; }
        public bool Nullable { get; set; }
        public bool IsIndex { get; set; }
        public int Size { get; set; }

        /// <summary>The column default, which the host's save applies to an unset value.</summary>
        public object DefaultValue { get; set; }
    }

    /// <summary>Children of the named class whose ChildProperty equals this object's ParentProperty.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ChildCollectionAttribute : Attribute
    {
        public ChildCollectionAttribute(string childClass, string parentProperty, string childProperty)
        {
            ChildClass = childClass;
            ParentProperty = parentProperty;
            ChildProperty = childProperty;
        }

        public string ChildClass { get; private set; }
        public string ParentProperty { get; private set; }
        public string ChildProperty { get; private set; }
    }

    [Flags]
    public enum UserSelectableParams
    {
        None = 0,
        InformationPane = 1,
        Insert = 2,
        Link = 4,
        Add = 8,
        AddAndView = 16
    }

    public sealed class UserSelectableAttribute : Attribute
    {
        public UserSelectableAttribute(UserSelectableParams parameters)
        {
        }
    }

    public sealed class LookUpIDAttribute : Attribute
    {
        public LookUpIDAttribute(Type type, string keyProperty, string idProperty, string lookUpIDProperty, string nameProperty)
        {
        }
    }

    public static class UIType
    {
        public const string TextBox = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox";
        public const string CheckBox = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox";
        public const string Combobox = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ComboBox";
    }

    public sealed class UserInterfacePropertyAttribute : Attribute
    {
        public string ControlType { get; set; }
        public bool QuickSearch { get; set; }
    }

    [Flags]
    public enum NoAuditDetailAttributeOptions
    {
        NoInsert = 1,
        NoUpdate = 2,
        DetailAsAdditionalInformation = 4
    }

    public sealed class NoAuditDetailAttribute : Attribute
    {
        public NoAuditDetailAttribute(NoAuditDetailAttributeOptions options)
        {
        }
    }

    public sealed class ControlIntegerRangeValidationAttribute : Attribute
    {
        public ControlIntegerRangeValidationAttribute(int minimum, int maximum)
        {
        }
    }

    public enum ConfigurableParams
    {
        None
    }

    public sealed class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(ConfigurableParams parameters)
        {
        }
    }

    public enum DynamicViewColumnType
    {
        DateTimeSpan
    }

    public sealed class DynamicViewAttribute : Attribute
    {
        public DynamicViewAttribute(Type type, DynamicViewColumnType columnType)
        {
        }
    }

    public sealed class PropertyCacheEnabledAttribute : Attribute
    {
        public PropertyCacheEnabledAttribute(string property)
        {
        }
    }
}

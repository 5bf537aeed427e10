// Stand-in for the host access-control framework: the connection to the host server, here an
// in-memory object store that answers queries, applies updates and raises the host's object
// events to the callbacks registered for each class; also the error logger.
namespace SoftwareHouse.CrossFire.Common.ClientInterfaceLayer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;
    using SoftwareHouse.CrossFire.Common.Objects;

    public enum NotificationReturn
    {
        Always,
        Synchronous,
        Asynchronous,
        AfterOperationExecution
    }

    /// <summary>The journal's client notification service, named by its full type name.</summary>
    public interface IClientInterfaceEngine
    {
    }

    public class ObjectCreatedEventArgs : EventArgs
    {
        public ObjectCreatedEventArgs(Type classType, Guid id, string description)
        {
            ClassType = classType;
        }

        public Type ClassType { get; private set; }
    }

    public class ObjectDeletedEventArgs : EventArgs
    {
    }

    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(PropertyChangedEventArgs[] changedProperties)
        {
            ChangedProperties = changedProperties;
        }

        public PropertyChangedEventArgs[] ChangedProperties { get; private set; }
    }

    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(string property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class ClientServerConnection : IDisposable
    {
        private static readonly ClientServerConnection _instance = new ClientServerConnection();
        private readonly object _lock = new object();
        private readonly Dictionary<int, DataServiceObject> _store = new Dictionary<int, DataServiceObject>();
        private readonly Dictionary<int, int> _owners = new Dictionary<int, int>();
        private readonly List<Tuple<Type, string[], EventHandler>> _callbacks = new List<Tuple<Type, string[], EventHandler>>();
        private readonly List<JournalLog> _journalEntries = new List<JournalLog>();
        private int _lastID;

        public static ClientServerConnection Instance { get { return _instance; } }

        public static event EventHandler LostServerCommunication;

        public bool HeartBeat { get; set; }

        /// <summary>Copies of the journal entries posted through Notify, oldest first.</summary>
        public IList<JournalLog> JournalEntries
        {
            get { lock (_lock) { return _journalEntries.ToList(); } }
        }

        /// <summary>
        /// In this stub the method returns true at once and makes no connection; the host
        /// framework's client connects to the host server here.
        /// </summary>
        public bool ConnectToServer()
        {
            return true;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _callbacks.Clear();
            }
        }

        public void RegisterTypeClientCallback(Type eventType, string[] classNames, EventHandler callback, NotificationReturn notification)
        {
            lock (_lock)
            {
                _callbacks.Add(Tuple.Create(eventType, classNames, callback));
            }
        }

        public void UnregisterClientCallback(Type eventType, EventHandler callback)
        {
            lock (_lock)
            {
                _callbacks.RemoveAll(c => c.Item1 == eventType && c.Item3 == callback);
            }
        }

        /// <summary>The host's save: stores the object (in the owner's container when one is given); a new object gets its ID and raises ObjectCreated.</summary>
        public void SaveObject(DataServiceObject obj, DataServiceObject owner = null)
        {
            bool created = obj.ObjectID == 0;
            lock (_lock)
            {
                if (created)
                {
                    obj.ObjectID = ++_lastID;
                    ApplyDefaults(obj);
                }
                obj.Validate(null);
                _store[obj.ObjectID] = obj.Copy();
                if (owner != null)
                {
                    _owners[obj.ObjectID] = owner.ObjectID;
                }
            }
            if (created)
            {
                Raise(typeof(ObjectCreatedEventArgs), obj.GetType().FullName, Load(obj, false), new ObjectCreatedEventArgs(obj.GetType(), Guid.NewGuid(), string.Empty));
            }
        }

        /// <summary>The host's delete: removes the object and its container items and raises ObjectDeleted with its key.</summary>
        public void DeleteObject(ObjectKey key)
        {
            DataServiceObject stored;
            lock (_lock)
            {
                stored = Find(key);
                if (stored == null)
                {
                    return;
                }
                stored.Delete();
                _store.Remove(stored.ObjectID);
                foreach (int item in _owners.Where(o => o.Value == stored.ObjectID).Select(o => o.Key).ToList())
                {
                    _store.Remove(item);
                    _owners.Remove(item);
                }
            }
            Raise(typeof(ObjectDeletedEventArgs), stored.GetType().FullName, stored.ObjectKey, new ObjectDeletedEventArgs());
        }

        public object CreateObject(Type type)
        {
            object created = Activator.CreateInstance(type);
            DataServiceObject dataObject = created as DataServiceObject;
            if (dataObject != null)
            {
                dataObject.Initialize(false);
            }
            return created;
        }

        /// <summary>Objects of the type (or derived) matching a "Property=?" filter, without containers.</summary>
        public object FindCollection(Type type, string filter, object[] arguments)
        {
            lock (_lock)
            {
                return new DataServiceCollection(Query(type, filter, arguments).Select(o => Load(o, false)).ToList());
            }
        }

        public object FindObject(Type type, string filter, object[] arguments, bool loadContainer)
        {
            lock (_lock)
            {
                DataServiceObject found = Query(type, filter, arguments).FirstOrDefault();
                return found == null ? null : Load(found, loadContainer);
            }
        }

        public object FindObject(ObjectKey key, bool loadContainer)
        {
            lock (_lock)
            {
                DataServiceObject found = Find(key);
                return found == null ? null : Load(found, loadContainer);
            }
        }

        /// <summary>The object of that type and ID, with its container loaded.</summary>
        public object FindObject(Type type, int objectID)
        {
            return FindObject(new ObjectKey(type, objectID), true);
        }

        /// <summary>Sets the named properties, each value converted to its property's type, and raises ObjectChanged with the properties whose value changed.</summary>
        public void UpdateObject(ObjectKey key, string[] properties, object[] values)
        {
            List<PropertyChangedEventArgs> changes = new List<PropertyChangedEventArgs>();
            DataServiceObject updated;
            lock (_lock)
            {
                DataServiceObject stored = Find(key);
                if (stored == null)
                {
                    throw new DataServiceException("Object not found: " + key.ClassType + " " + key.Values[0]);
                }
                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyInfo property = FindProperty(stored.GetType(), properties[i]);
                    object oldValue = property.GetValue(stored);
                    property.SetValue(stored, ConvertTo(values[i], property.PropertyType));
                    object newValue = property.GetValue(stored);
                    if (!Equals(oldValue, newValue))
                    {
                        changes.Add(new PropertyChangedEventArgs(properties[i], oldValue, newValue));
                    }
                }
                updated = Load(stored, false);
            }
            if (changes.Count > 0)
            {
                Raise(typeof(ObjectChangedEventArgs), updated.GetType().FullName, updated, new ObjectChangedEventArgs(changes.ToArray()));
            }
        }

        /// <summary>Notify on IClientInterfaceEngine keeps a copy of the journal entry and raises ObjectCreated for JournalLog.</summary>
        public object ServiceRequest(string service, string method, object[] arguments)
        {
            if (service != typeof(IClientInterfaceEngine).FullName || method != "Notify")
            {
                throw new NotSupportedException(service + "." + method);
            }
            JournalLog entry = ((JournalLog)arguments[0]).Copy();
            lock (_lock)
            {
                _journalEntries.Add(entry);
            }
            Raise(typeof(ObjectCreatedEventArgs), typeof(JournalLog).FullName, entry, (EventArgs)arguments[1]);
            return null;
        }

        /// <summary>The object's container: the items saved into it and the children its ChildCollection attributes name.</summary>
        internal IDataServiceCollection LoadContainer(DataServiceObject owner)
        {
            lock (_lock)
            {
                List<DataServiceObject> items = _store.Values.Where(o => _owners.ContainsKey(o.ObjectID) && _owners[o.ObjectID] == owner.ObjectID).ToList();
                foreach (ChildCollectionAttribute child in owner.GetType().GetCustomAttributes(typeof(ChildCollectionAttribute), true))
                {
                    object parentValue = FindProperty(owner.GetType(), child.ParentProperty).GetValue(owner);
                    items.AddRange(_store.Values.Where(o => o.GetType().FullName == child.ChildClass
                        && Equals(FindProperty(o.GetType(), child.ChildProperty).GetValue(o), parentValue)));
                }
                return new DataServiceCollection(items.Select(o => Load(o, false)).ToList());
            }
        }

        private DataServiceObject Find(ObjectKey key)
        {
            DataServiceObject found;
            _store.TryGetValue(Convert.ToInt32(key.Values[0], CultureInfo.InvariantCulture), out found);
            return found != null && key.ClassType.IsInstanceOfType(found) ? found : null;
        }

        private IEnumerable<DataServiceObject> Query(Type type, string filter, object[] arguments)
        {
            string property = filter.Split('=')[0].Trim();
            return _store.Values.Where(o => type.IsInstanceOfType(o)).ToList().Where(o =>
            {
                PropertyInfo info = FindProperty(o.GetType(), property);
                return Equals(info.GetValue(o), ConvertTo(arguments[0], info.PropertyType));
            });
        }

        private static DataServiceObject Load(DataServiceObject stored, bool loadContainer)
        {
            DataServiceObject copy = stored.Copy();
            copy.Initialize(loadContainer);
            return copy;
        }

        private void Raise(Type eventType, string className, object sender, EventArgs args)
        {
            List<EventHandler> handlers;
            lock (_lock)
            {
                handlers = _callbacks.Where(c => c.Item1 == eventType && c.Item2.Contains(className)).Select(c => c.Item3).ToList();
            }
            foreach (EventHandler handler in handlers)
            {
                handler(sender, args);
            }
        }

        private static void ApplyDefaults(DataServiceObject obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties())
            {
                PersistentPropertyAttribute column = (PersistentPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(PersistentPropertyAttribute));
                if (column != null && column.DefaultValue != null && obj[property.Name] == null)
                {
                    property.SetValue(obj, ConvertTo(column.DefaultValue, property.PropertyType));
                }
            }
        }

        /// <summary>The most derived property of that name (a class may hide its base's).</summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            throw new DataServiceException("Unknown property " + name);
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace SoftwareHouse.CrossFire.Common.Core
{
    using System;
    using System.Diagnostics;

    public delegate void TraceLevelUpdatedEventHandler(string assemblyName, string switchName, int level);

    /// <summary>Writes log entries to Trace; TraceLevelUpdatedEvent carries the host's trace-level changes.</summary>
    public class ErrorLogger : IDisposable
    {
        public ErrorLogger() : this(false)
        {
        }

        public ErrorLogger(bool receiveTraceLevelUpdates)
        {
        }

        public event TraceLevelUpdatedEventHandler TraceLevelUpdatedEvent;

        public void WriteLogEntry(string message, EventLogEntryType type)
        {
            Trace.WriteLine(type + ": " + message);
        }

        public void Dispose()
        {
            TraceLevelUpdatedEvent = null;
        }
    }
}

// Stand-in for the host access-control framework: shared utilities, the small persisted objects
// (time zones, partitions, action items, schedules) and the journal.
namespace SoftwareHouse.CrossFire.Common.Shared
{
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;

    public static class Utilities
    {
        public enum AdjustFrameRateEnum
        {
        }

        public static void XFFormattedTrace(TraceSwitch traceSwitch, TraceLevel level, string format, params object[] args)
        {
            if (level != TraceLevel.Off && traceSwitch.Level >= level)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), traceSwitch.DisplayName);
            }
        }
    }

    public static class ObjectUtils
    {
        /// <summary>Copies the per-state images (values named StateImage...) from one object to another.</summary>
        public static void CopyStateImages(IDataServiceObject source, IDataServiceObject target)
        {
            DataServiceObject from = (DataServiceObject)source;
            foreach (string name in from.ValueNames.Where(n => n.StartsWith("StateImage")).ToList())
            {
                ((DataServiceObject)target)[name] = from[name];
            }
        }
    }

    public enum JournalLogNetVideoActivityCode
    {
        CameraVideoLossBegin,
        CameraVideoLossEnd,
        CameraMotionBegin,
        CameraMotionEnd,
        CameraAlarmInBegin,
        CameraAlarmInEnd
    }
}

namespace SoftwareHouse.CrossFire.Common.Objects
{
    using System;
    using System.Collections.Generic;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;
    using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
    using SoftwareHouse.CrossFire.Server.VideoServerComponent;

    [Serializable]
    public class Partition : DataServiceObject
    {
    }

    [Serializable]
    public class TimeZone : DataServiceObject
    {
    }

    /// <summary>An action held in an object's container: sets PropertyName to PropertyValue while its schedule is active.</summary>
    [Serializable]
    public class ActionItem : DataServiceObject
    {
        public string PropertyName
        {
            get { return Get("PropertyName", string.Empty); }
            set { this["PropertyName"] = value; }
        }

        public string PropertyValue
        {
            get { return Get("PropertyValue", string.Empty); }
            set { this["PropertyValue"] = value; }
        }

        public int ScheduleID
        {
            get { return Get("ScheduleID", 0); }
            set { this["ScheduleID"] = value; }
        }
    }

    [Serializable]
    public class ScheduleItem : DataServiceObject
    {
        public bool Active
        {
            get { return Get("Active", false); }
            set { this["Active"] = value; }
        }
    }

    /// <summary>One journal entry, filled by the caller and posted through the Notify service.</summary>
    public class JournalLog : IJournalLog
    {
        private List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public string MessageType { get; set; }
        public int MessageTypeId { get; set; }
        public JournalPartitionRule PartitionIDRule { get; set; }
        public JournalLogProcessControlEnum PersistOption { get; set; }
        public DateTime MessageUTC { get; set; }
        public DateTime MessageDateTime { get; set; }
        public DateTime ServerUTC { get; set; }
        public DateTime ServerDateTime { get; set; }
        public object PrimaryObject { get; set; }
        public ObjectKey PrimaryObjectKey { get; set; }
        public string PrimaryObjectName { get; set; }
        public ObjectKey SecondaryObjectKey { get; set; }
        public string SecondaryObjectName { get; set; }
        public string MessageCode { get; private set; }

        public IList<KeyValuePair<string, object>> Items { get { return _items; } }

        public void ResetMessage()
        {
            foreach (var property in typeof(JournalLog).GetProperties())
            {
                if (property.CanWrite)
                {
                    property.SetValue(this, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
                }
            }
            MessageCode = null;
            _items.Clear();
        }

        public void AddMessageItem(string tag, object value)
        {
            _items.Add(new KeyValuePair<string, object>(tag, value));
        }

        public void AddObjectType(string tag, Type type)
        {
            AddMessageItem(tag, type.FullName);
        }

        public void SetMessageCode(string tag, string name, int code)
        {
            MessageCode = name;
            AddMessageItem(tag, code);
        }

        /// <summary>A copy that keeps this entry after the reused original is reset.</summary>
        public JournalLog Copy()
        {
            JournalLog copy = (JournalLog)MemberwiseClone();
            copy._items = new List<KeyValuePair<string, object>>(_items);
            return copy;
        }

    }
}

namespace SoftwareHouse.CrossFire.Common.ObjectDefinitions
{
    using System;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;

    [Serializable]
    public class ManualAction : DataServiceObject
    {
        public string Name
        {
            get { return Get("Name", string.Empty); }
            set { this["Name"] = value; }
        }

        public DateTime StartTime
        {
            get { return Get("StartTime", DateTime.MinValue); }
            set { this["StartTime"] = value; }
        }

        public DateTime EndTime
        {
            get { return Get("EndTime", DateTime.MinValue); }
            set { this["EndTime"] = value; }
        }

        public string OperatorName
        {
            get { return Get("OperatorName", string.Empty); }
            set { this["OperatorName"] = value; }
        }
    }

    public enum ManualActionStatus
    {
        started,
        stopped,
        scheduled,
        objectStateChanged,
        workInProgress,
        securityActionDismissed
    }

    public enum JournalLogMessageTypes
    {
        ManualAction,
        ObjectStateChanged,
        NetVideoActivity
    }

    public enum JournalLogActionCode
    {
        SoftwareHouseManualActionStop,
        SoftwareHouseManualActionScheduled,
        SoftwareHouseManualActionSecurityActionDismissed,
        SoftwareHouseObjectStateAddEvent
    }

    public enum JournalPartitionRule
    {
        UsePrimaryObjectPartitionId
    }

    public enum JournalLogProcessControlEnum
    {
    }

    public enum JournalLogStateChangeMethodCode
    {
        StateTransition
    }

    public enum JournalXmlTagManualAction
    {
        StartTime,
        EndTime,
        TargetObjectType,
        DetailsMessage,
        OperatorName,
        State,
        MessageCode
    }

    public enum JournalXmlTagObjectChangedState
    {
        MethodCode,
        ObjectType,
        MessageCode
    }

    public enum JournalXmlTagNetVideoActivity
    {
        ObjectType,
        MessageCode
    }
}

namespace SoftwareHouse.CrossFire.Server.VideoServerComponent
{
    using System;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.ObjectDefinitions;

    public interface IJournalLog
    {
        string MessageType { get; set; }
        int MessageTypeId { get; set; }
        JournalPartitionRule PartitionIDRule { get; set; }
        JournalLogProcessControlEnum PersistOption { get; set; }
        DateTime MessageUTC { get; set; }
        DateTime MessageDateTime { get; set; }
        DateTime ServerUTC { get; set; }
        DateTime ServerDateTime { get; set; }
        object PrimaryObject { get; set; }
        ObjectKey PrimaryObjectKey { get; set; }
        string PrimaryObjectName { get; set; }
        ObjectKey SecondaryObjectKey { get; set; }
        string SecondaryObjectName { get; set; }

        void ResetMessage();
        void AddMessageItem(string tag, object value);
        void AddObjectType(string tag, Type type);
        void SetMessageCode(string tag, string name, int code);
    }
}

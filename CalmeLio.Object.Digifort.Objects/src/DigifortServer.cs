/*
 * Defines the Digifort video server record, a VideoServer subclass whose settings are held in the
 * base object's keyed property store. Attributes map each setting to a database column, an editor
 * control and a tooltip. Most properties read their value through the indexer by key and replace a
 * missing value with a fixed fallback; setters write the value back, and enum settings are stored
 * as their integer values. Initialize sets the Digifort protocol type before handing off to the
 * base class, and Initialize and Delete both report unexpected errors through one shared trace
 * switch. CopyTo moves a chosen set of settings onto another server of the same type.
 */
namespace CalmeLio.Object.Digifort.Objects
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.Net;
    using System.Runtime.Serialization;
    
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;
    using SoftwareHouse.CrossFire.Common.Objects;
    using SoftwareHouse.CrossFire.Common.Shared;
    using SoftwareHouse.CrossFire.Common.VideoObjects;
    using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;

    /// <summary>
    /// The ChildCollection attribute links DigifortCamera objects to this server by pairing their
    /// ServerID with this server's ObjectID.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "CalmeLio.Object.Digifort.Objects")]
    [ClassDescription(typeof(DigifortServer), "DigifortServerDescription")]
    [ChildCollection("CalmeLio.Object.Digifort.Objects.DigifortCamera", "ObjectID", "ServerID")]
    public class DigifortServer : VideoServer
    {
        /// <summary>
        /// This trace switch is static, so every server instance shares it, and it is looked up by
        /// the name "DigifortServer". Trace calls below write only when the switch's configured
        /// level lets Error messages through.
        /// </summary>
        private static TraceSwitch _traceSwitch = new TraceSwitch("DigifortServer", "DigifortServer Trace Switch");

        /// <summary>
        /// The protocol type is assigned before base.Initialize runs, so the base class already
        /// sees the Digifort protocol when it runs. base.Initialize is called whether or not the
        /// assignment succeeded, unless a DataServiceException ended the method first.
        /// </summary>
        protected override void Initialize(bool loadContainer)
        {
            try
            {
                this.VideoProtocolEnum = VideoProtocolType.Digifort_Object;
            }
            catch (DataServiceException serviceEx)
            {
                // Data service errors are passed to the caller, and base initialization is then
                // skipped.
                throw serviceEx;
            }
            catch (Exception ex)
            {
                // Any other failure is only traced. Execution then falls through to
                // base.Initialize instead of stopping.
                Utilities.XFFormattedTrace(_traceSwitch, TraceLevel.Error, "Exception in DigifortCamera.Initialize(). Exception Details: {0}", ex.Message);
            }
            base.Initialize(loadContainer);
        }

        /// <summary>
        /// This adds no checks of its own; all validation for this type comes from the base class.
        /// </summary>
        protected override void Validate(IDataServiceObject currentOperator)
        {
            base.Validate(currentOperator);
        }

        /// <summary>
        /// Data service failures reach the caller; any other exception is traced and then reaches
        /// the caller too, so a failed delete is never seen as finished.
        /// </summary>
        protected override void Delete()
        {
            try
            {
                base.Delete();
            }
            catch (DataServiceException serviceEx)
            {
                throw serviceEx;
            }
            catch (Exception ex)
            {
                Utilities.XFFormattedTrace(_traceSwitch, TraceLevel.Error, "Exception in DigifortServer.Delete(). Exception Details: {0}", ex.Message);
                // The bare throw passes on the same exception object, so the caller still sees the
                // delete fail.
                throw;
            }
        }

        /// <summary>
        /// When the target is null or is not a DigifortServer, nothing is copied and no error is
        /// raised. Only the fields assigned below are copied. Name, IPAddress, the alarm and
        /// time-sync settings and the other properties keep whatever values the target already has.
        /// </summary>
        public override void CopyTo(IDataServiceObject newObject)
        {
            if (newObject == null || !(newObject is DigifortServer))
            {
                return;
            }
            // The is-check above means this cast always yields a non-null DigifortServer.
            DigifortServer configElement = newObject as DigifortServer;
            configElement.Description = this.Description;
            configElement.Enabled = this.Enabled;
            configElement.PollPeriod = this.PollPeriod;
            configElement.TimeZoneID = this.TimeZoneID;
            configElement.TimeZoneKey = this.TimeZoneKey;
            configElement.UserID = this.UserID;
            configElement.Password = this.Password;
            // DecodedPassword is copied together with Password, so the target's two password forms
            // match the source's.
            configElement.DecodedPassword = this.DecodedPassword;
            configElement.LivePort = this.LivePort;
            configElement.RemotePort = this.RemotePort;
            // State images are copied separately from the property values, through ObjectUtils.
            ObjectUtils.CopyStateImages(this, configElement);
        }

        /// <summary>
        /// The name is persisted as an indexed string column of up to 100 characters and can be
        /// found by quick search.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerNameToolTipText")]
        [UserInterfaceProperty(ControlType = UIType.TextBox, QuickSearch = true)]
        [PersistentProperty("Name", DbType.String, IsIndex = true, Size = 100)]
        [UserSelectable(UserSelectableParams.None)]
        public override string Name
        {
            get
            {
                object obj = this["Name"];
                // An unset name is returned as an empty string rather than null, so callers can
                // use the result without a null check.
                return (obj == null ? "" : (string)obj);
            }
            set
            {
                this["Name"] = value;
            }
        }

        [ToolTipText(typeof(DigifortServer), "DigifortServerDescriptionToolTipText")]
        [UserInterfaceProperty(ControlType = UIType.TextBox, QuickSearch = true)]
        [UserSelectable(UserSelectableParams.None)]
        [PersistentProperty("Description", DbType.String, Nullable = true, IsIndex = false, Size = 500)]
        public override string Description
        {
            get
            {
                object obj = this["Description"];
                return (obj == null ? "" : (string)obj);
            }
            set
            {
                this["Description"] = value;
            }
        }

        [PersistentProperty("Enabled", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue = false)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerEnabledToolTipText")]
        [UserSelectable(UserSelectableParams.Add)]
        [UserInterfaceProperty(ControlType = UIType.CheckBox, QuickSearch = true)]
        public override bool Enabled
        {
            get
            {
                object obj = this["Enabled"];
                // A missing value is read as false. The cast to object lets both branches of the
                // conditional share a type before the unboxing to bool.
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["Enabled"] = value;
            }
        }

        /// <summary>
        /// The address is held as free text of up to 100 characters. Nothing here checks its
        /// format.
        /// </summary>
        [UserSelectable(UserSelectableParams.Add)]
        [PersistentProperty("IPAddress", DbType.String, Nullable = true, IsIndex = false, Size = 100)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerIPAddressToolTipText")]
        [UserInterfaceProperty(ControlType = UIType.TextBox, QuickSearch = true)]
        public override string IPAddress
        {
            get
            {
                object obj = this["IPAddress"];
                return (obj == null ? "" : (string)obj);
            }
            set
            {
                this["IPAddress"] = value;
            }
        }

        /// <summary>
        /// The column default is 8600, but when the store holds no value the getter returns
        /// int.MinValue. That value lies outside the 0 to int.MaxValue range the validation
        /// attribute allows, so it cannot be mistaken for a valid port.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerLivePortToolTipText")]
        [UserSelectable(UserSelectableParams.None)]
        [PersistentProperty("LivePort", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 8600)]
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        public override int LivePort
        {
            get
            {
                object obj = this["LivePort"];
                // The stored object is unboxed directly to int, so the store is expected to hold
                // an Int32 for this key.
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["LivePort"] = value;
            }
        }

        /// <summary>
        /// Follows the same pattern as LivePort, with a column default of 8601 and int.MinValue
        /// returned when unset.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerRemotePortToolTipText")]
        [UserSelectable(UserSelectableParams.None)]
        [PersistentProperty("RemotePort", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 8601)]
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        public override int RemotePort
        {
            get
            {
                object obj = this["RemotePort"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["RemotePort"] = value;
            }
        }

        /// <summary>
        /// Follows the same pattern, with a column default of 5003 and int.MinValue returned when
        /// unset.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerAlarmPortToolTipText")]
        [UserSelectable(UserSelectableParams.Add)]
        [PersistentProperty("AlarmPort", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 5003)]
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        public override int AlarmPort
        {
            get
            {
                object obj = this["AlarmPort"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["AlarmPort"] = value;
            }
        }

        /// <summary>
        /// The user ID is marked as not configurable and has no UserInterfaceProperty, so it gets
        /// no editor control here. Empty text is returned when unset.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerUserIDToolTipText")]
        [Configurable(ConfigurableParams.None)]
        [PersistentProperty("UserID", DbType.String, Nullable = true, IsIndex = false, Size = 50)]
        public override string UserID
        {
            get
            {
                object obj = this["UserID"];
                return (obj == null ? "" : (string)obj);
            }
            set
            {
                this["UserID"] = value;
            }
        }

        /// <summary>
        /// The column default is 100. Like the other integer settings, a missing value reads as
        /// int.MinValue.
        /// </summary>
        [UserSelectable(UserSelectableParams.None)]
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        [UserInterfaceProperty(ControlType = UIType.TextBox, QuickSearch = true)]
        [PersistentProperty("PollPeriod", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 100)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerPollPeriodToolTipText")]
        public override int PollPeriod
        {
            get
            {
                object obj = this["PollPeriod"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["PollPeriod"] = value;
            }
        }

        /// <summary>
        /// The column default is 10. Values below 0 fail the range validation, and a missing value
        /// reads as int.MinValue.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerCommFailDelayToolTipText")]
        [PersistentProperty("CommFailDelay", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 10)]
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        [UserSelectable(UserSelectableParams.Add)]
        public override int CommFailDelay
        {
            get
            {
                object obj = this["CommFailDelay"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["CommFailDelay"] = value;
            }
        }

        /// <summary>
        /// The enum is persisted in an Int32 column. The setter stores (int)value, and the getter
        /// casts the stored int back to the enum.
        /// </summary>
        [UserSelectable(UserSelectableParams.Add)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerAdjustFrameRateToolTipText")]
        [PersistentProperty("AdjustFrameRate", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 0)]
        [UserInterfaceProperty(ControlType = UIType.Combobox)]
        public override Utilities.AdjustFrameRateEnum AdjustFrameRate
        {
            get
            {
                object obj = this["AdjustFrameRate"];
                // A missing value comes back as the enum cast from -1, which need not be a named
                // member. For example, a stored 2 reads as (AdjustFrameRateEnum)2.
                return (obj == null ? (Utilities.AdjustFrameRateEnum)(-1) : (Utilities.AdjustFrameRateEnum)((int)obj));
            }
            set
            {
                this["AdjustFrameRate"] = (int)value;
            }
        }

        [UserSelectable(UserSelectableParams.Add)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerIsAdjustFrameRateToolTipText")]
        [PersistentProperty("IsAdjustFrameRate", DbType.Boolean, Nullable = true, IsIndex = false)]
        public override bool IsAdjustFrameRate
        {
            get
            {
                object obj = this["IsAdjustFrameRate"];
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["IsAdjustFrameRate"] = value;
            }
        }

        /// <summary>
        /// The codec is stored and returned as a raw integer. No enum conversion is applied, and it
        /// reads as int.MinValue when unset.
        /// </summary>
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        [UserSelectable(UserSelectableParams.Add)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerCodecTypeToolTipText")]
        [PersistentProperty("CodecType", DbType.Int32, Nullable = true, IsIndex = false)]
        public override int CodecType
        {
            get
            {
                object obj = this["CodecType"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["CodecType"] = value;
            }
        }

        [PersistentProperty("TimeSync", DbType.Boolean, Nullable = true, IsIndex = false)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerTimeSyncToolTipText")]
        [UserSelectable(UserSelectableParams.Add)]
        public override bool TimeSync
        {
            get
            {
                object obj = this["TimeSync"];
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["TimeSync"] = value;
            }
        }

        /// <summary>
        /// The value is stored as an integer and shown through a DateTimeSpan dynamic-view column.
        /// Its column default is 0, while a missing value reads as int.MinValue.
        /// </summary>
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        [PersistentProperty("TimeSyncAt", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 0)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerTimeSyncAtToolTipText")]
        [DynamicView(typeof(DigifortServer), DynamicViewColumnType.DateTimeSpan)]
        [UserSelectable(UserSelectableParams.Add)]
        public override int TimeSyncAt
        {
            get
            {
                object obj = this["TimeSyncAt"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["TimeSyncAt"] = value;
            }
        }

        /// <summary>
        /// Changes to this value are audited as additional information rather than as a detailed
        /// field change.
        /// </summary>
        [ControlIntegerRangeValidation(0, int.MaxValue)]
        [UserSelectable(UserSelectableParams.Add)]
        [NoAuditDetail(NoAuditDetailAttributeOptions.DetailAsAdditionalInformation)]
        [PersistentProperty("AlarmRecordRate", DbType.Int32, Nullable = true, IsIndex = false)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerAlarmRecordRateToolTipText")]
        public override int AlarmRecordRate
        {
            get
            {
                object obj = this["AlarmRecordRate"];
                return ((int)(obj == null ? int.MinValue : obj));
            }
            set
            {
                this["AlarmRecordRate"] = value;
            }
        }

        /// <summary>
        /// Stored as an int with a column default of 0. A missing value reads as
        /// ServerAlarmType.NONE rather than through a cast.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerAlarmTypeToolTipText")]
        [UserSelectable(UserSelectableParams.Add)]
        [PersistentProperty("AlarmType", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 0)]
        public override ServerAlarmType AlarmType
        {
            get
            {
                object obj = this["AlarmType"];
                return (obj == null ? ServerAlarmType.NONE : (ServerAlarmType)((int)obj));
            }
            set
            {
                this["AlarmType"] = (int)value;
            }
        }

        /// <summary>
        /// Shown as a checkbox in both add and view modes, with a column default of false.
        /// </summary>
        [UserSelectable(UserSelectableParams.AddAndView)]
        [UserInterfaceProperty(ControlType = UIType.CheckBox)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerCommlossToolTipText")]
        [PersistentProperty("Commloss", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue = false)]
        public override bool Commloss
        {
            get
            {
                object obj = this["Commloss"];
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["Commloss"] = value;
            }
        }

        /// <summary>
        /// The column default is true, but when the store holds no value the getter returns false,
        /// the same fallback as the other boolean settings.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerCommRestoreToolTipText")]
        [PersistentProperty("CommRestore", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue = true)]
        [UserSelectable(UserSelectableParams.AddAndView)]
        [UserInterfaceProperty(ControlType = UIType.CheckBox)]
        public override bool CommRestore
        {
            get
            {
                object obj = this["CommRestore"];
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["CommRestore"] = value;
            }
        }

        /// <summary>
        /// Unlike the other properties, this key has no column of its own. It is built from and
        /// written to TimeZoneID, and the attribute names that same property for caching.
        /// </summary>
        [ToolTipText(typeof(DigifortServer), "DigifortServerTimeZoneKeyToolTipText")]
        [NoAuditDetail(NoAuditDetailAttributeOptions.DetailAsAdditionalInformation)]
        [UserSelectable(UserSelectableParams.AddAndView)]
        [PropertyCacheEnabled("TimeZoneID")]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.SelectionControl")]
        public override ObjectKey TimeZoneKey
        {
            get
            {
                // An unset TimeZoneID, marked by int.MinValue, produces a TimeZone key with ID 0
                // instead of an invalid key.
                if (this.TimeZoneID == int.MinValue)
                {
                    return new ObjectKey(typeof(SoftwareHouse.CrossFire.Common.Objects.TimeZone), 0);
                }
                else
                {
                    return new ObjectKey(typeof(SoftwareHouse.CrossFire.Common.Objects.TimeZone), this.TimeZoneID);
                }
            }

            set
            {
                // A null key, or one with null Values, is ignored and leaves TimeZoneID unchanged.
                if (value != null && value.Values != null)
                {
                    // Only the first key value is used. It is converted with invariant culture, so
                    // a value of "5" sets TimeZoneID to 5 whatever the current locale.
                    this.TimeZoneID = Convert.ToInt32(value.Values[0], NumberFormatInfo.InvariantInfo);
                }
            }
        }

        /// <summary>
        /// Free text of up to 100 characters, returned as an empty string when unset.
        /// </summary>
        [PersistentProperty("Domain", DbType.String, Nullable = true, IsIndex = false, Size = 100)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerDomainToolTipText")]
        [UserSelectable(UserSelectableParams.Add)]
        public override string Domain
        {
            get
            {
                object obj = this["Domain"];
                return (obj == null ? "" : (string)obj);
            }
            set
            {
                this["Domain"] = value;
            }
        }

        /// <summary>
        /// The template flag is persisted with a default of false and can be found by quick search.
        /// </summary>
        [PersistentProperty("Template", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue = false)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerTemplateToolTipText")]
        [UserInterfaceProperty(ControlType = UIType.CheckBox, QuickSearch = true)]
        [UserSelectable(UserSelectableParams.None)]
        public override bool Template
        {
            get
            {
                object obj = this["Template"];
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["Template"] = value;
            }
        }

        /// <summary>
        /// This property is declared virtual rather than override, so it is introduced on this
        /// class. It is stored as an int and converted back to VideoServerAlarm when read.
        /// </summary>
        [UserInterfaceProperty(ControlType = UIType.Combobox)]
        [NoAuditDetail(NoAuditDetailAttributeOptions.DetailAsAdditionalInformation)]
        [PersistentProperty("VideoServerAlarm", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue = 0)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerVideoServerAlarmToolTipText")]
        [UserSelectable(UserSelectableParams.AddAndView)]
        public virtual VideoServerAlarm VideoServerAlarm
        {
            get
            {
                object obj = this["VideoServerAlarm"];
                // A missing value reads as the VideoServerAlarm value 0. Any other stored int is
                // cast directly, whether or not it matches a named member.
                return (obj == null ? (VideoServerAlarm)0 : (VideoServerAlarm)((int)obj));
            }
            set
            {
                this["VideoServerAlarm"] = (int)value;
            }
        }

        /// <summary>
        /// Declared virtual on this class. It is audited as additional information and shown in add
        /// and view modes.
        /// </summary>
        [NoAuditDetail(NoAuditDetailAttributeOptions.DetailAsAdditionalInformation)]
        [UserInterfaceProperty(ControlType = UIType.CheckBox, QuickSearch = true)]
        [PersistentProperty("Online_", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue = true)]
        [ToolTipText(typeof(DigifortServer), "DigifortServerOnlineToolTipText")]
        [UserSelectable(UserSelectableParams.AddAndView)]
        public virtual bool Online
        {
            get
            {
                object obj = this["Online"];
                // A missing value reads as false, even though the column default is true.
                return ((bool)(obj == null ? (object)false : obj));
            }
            set
            {
                this["Online"] = value;
            }
        }
    }
}

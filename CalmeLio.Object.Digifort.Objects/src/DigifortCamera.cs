/*
 * Defines a camera object whose settings live in the base class's string-keyed property store
 * rather than in fields. Each getter reads the store under the same key as its column name, turns
 * a null entry into a fixed default and otherwise converts the value back to the property's type.
 * Each setter writes straight back under that key. Attributes on each property tie it to a
 * database column, an edit control and a tooltip resource. CopyTo carries only the camera type,
 * the enabled flag and the state images over to another camera.
 */
namespace CalmeLio.Object.Digifort.Objects
{
    using System;
    using System.Data;
    using System.Runtime.Serialization;
    using CalmeLio.Object.Digifort.Objects.Properties;
    using SoftwareHouse.CrossFire.Common.Objects;
    using SoftwareHouse.CrossFire.Common.VideoObjects;
    using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.Shared;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;



    /// <summary>
    /// Object that client software uses to display camera on map, get live/replay video, and set device to sent out certain data.
    /// </summary>
    [Serializable]
    [UserSelectable(UserSelectableParams.InformationPane)]
    [LookUpID(typeof(Partition), "PartitionKey", "PartitionID", "ObjectID", "Name")]
    [DataContract(Namespace="CalmeLio.Object.Digifort.Objects")]
    [CLSCompliantAttribute(true)]	
    [ClassDescription(typeof(DigifortCamera), "DigifortCameraDescription")]
    public class DigifortCamera: VideoCamera
    {
       
        [PersistentProperty("FullScreen", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue=false)]
        [UserSelectable(UserSelectableParams.Insert)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox", QuickSearch = false)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraFullScreenToolTipText")]
        public override bool FullScreen
        {
            get
            {
                // Reads by the same key as the column named in the attribute above; the setter
                // writes under that key too.
                object value = this["FullScreen"];
                // A null entry reads as false, so an unset value does not reach the unbox below.
                if (value == null) return false;
                // Unboxing needs the stored object to be a bool; any other boxed type throws
                // InvalidCastException.
                return (bool)value;
            }
            set { this["FullScreen"] = value; }
        }

        /// <summary>
        /// Name is the only indexed column in this class and is limited to 100 characters.
        /// </summary>
        [PersistentProperty("Name", DbType.String, Size = 100, IsIndex = true)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraNameToolTipText")]
        [UserSelectable(UserSelectableParams.InformationPane)]
        public override string Name
        {
            get
            {
                object value = this["Name"];
                // Null maps to an empty string, so callers never get null from Name.
                if (value == null) return string.Empty;
                // A stored value that is not a string throws InvalidCastException here.
                return (string)value;
            }
            set { this["Name"] = value; }
        }

        /// <summary>
        /// Description allows up to 500 characters and may be null in the column.
        /// </summary>
        [PersistentProperty("Description", DbType.String, Size = 500, Nullable = true, IsIndex = false)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.TextBox", QuickSearch = true)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraDescriptionToolTipText")]
        [UserSelectable(UserSelectableParams.InformationPane)]
        public override string Description
        {
            get
            {
                object value = this["Description"];
                // As with Name, an unset Description reads as an empty string.
                if (value == null) return string.Empty;
                return (string)value;
            }
            set { this["Description"] = value; }
        }

        [PersistentProperty("Enabled", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue=false)]
        [UserSelectable(UserSelectableParams.InformationPane)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox", QuickSearch = false)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraEnabledToolTipText")]
        public override bool Enabled
        {
            get
            {
                object value = this["Enabled"];
                // An unset Enabled entry reads as false, matching the column default.
                if (value == null) return false;
                return (bool)value;
            }
            set { this["Enabled"] = value; }
        }

        /// <summary>
        /// Audit details are suppressed on insert and update for this property and for Motion and
        /// Alarmin below.
        /// </summary>
        [PersistentProperty("VideoCameraAlarm", DbType.Int32, Nullable = true, IsIndex = false, DefaultValue=1)]
        [UserSelectable(UserSelectableParams.InformationPane | UserSelectableParams.Link)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ComboBox", QuickSearch = false)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraVideoCameraAlarmToolTipText")]
        [NoAuditDetail(NoAuditDetailAttributeOptions.NoInsert | NoAuditDetailAttributeOptions.NoUpdate)]
        public virtual VideoCameraAlarm VideoCameraAlarm
        {
            get
            {
                object value = this["VideoCameraAlarm"];
                // A null entry reads as VideoCameraAlarm.None.
                if (value == null) return VideoCameraAlarm.None;
                // The setter stores an int. A boxed int unboxes directly to an enum whose
                // underlying type is int, so this cast accepts what the setter wrote.
                return (VideoCameraAlarm)value;
            }
            // Written as an int to match the Int32 column type.
            set { this["VideoCameraAlarm"] = (int)value; }
        }
      
        [PersistentProperty("Motion", DbType.Boolean , Nullable = true, IsIndex = false, DefaultValue = false)]
        [UserSelectable(UserSelectableParams.InformationPane | UserSelectableParams.Link)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox", QuickSearch = false)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraMotionToolTipText")]
        [NoAuditDetail(NoAuditDetailAttributeOptions.NoInsert | NoAuditDetailAttributeOptions.NoUpdate)]
        public virtual bool Motion
        {
            get
            {
                object value = this["Motion"];
                // An unset Motion entry reads as false.
                if (value == null) return false;
                return (bool)value;
            }
            set { this["Motion"] = value; }
        }

        [PersistentProperty("Alarmin", DbType.Boolean, Nullable = true, IsIndex = false, DefaultValue = false)]
        [UserSelectable(UserSelectableParams.InformationPane | UserSelectableParams.Link)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.CheckBox", QuickSearch = false)]
        [ToolTipText(typeof(DigifortCamera), "DigifortCameraAlarminToolTipText")]
        [NoAuditDetail(NoAuditDetailAttributeOptions.NoInsert | NoAuditDetailAttributeOptions.NoUpdate)]
        public virtual bool Alarmin
        {
            get
            {
                object value = this["Alarmin"];
                // An unset Alarmin entry reads as false.
                if (value == null) return false;
                return (bool)value;
            }
            set { this["Alarmin"] = value; }
        }

        /// <summary>
        /// Unlike the other columns, CameraType has no DefaultValue in its attribute; the getter's
        /// fallback supplies one instead.
        /// </summary>
        [PersistentProperty("CameraType", DbType.Int32, Nullable = true, IsIndex = false)]
        [UserSelectable(UserSelectableParams.InformationPane | UserSelectableParams.Link)]
        [UserInterfaceProperty(ControlType = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.ControlLibrary.ComboBox", QuickSearch = true)]
        public virtual VideoCameraType CameraType
        {
            get
            {
                object value = this["CameraType"];
                // Null yields AlarmCamera. Otherwise a stored int 2 becomes the text "2", parses
                // to 2 and is cast to the VideoCameraType with value 2. Non-integer text would
                // throw FormatException.
                if (value == null) return VideoCameraType.AlarmCamera;
                // The stored value is parsed from its string form rather than cast, so a value
                // held as a boxed int or an integer string converts.
                return (VideoCameraType)int.Parse(value.ToString());
            }
            // Stored as an int to match the Int32 column, as VideoCameraAlarm does.
            set { this["CameraType"] = (int)value; }
        }

        /// <summary>
        /// Object-Specific Initialization 
        /// </summary>
        /// <param name="loadContainer"></param>
        protected override void Initialize(bool loadContainer)
        {
            // An exception from base initialization goes back to the caller.
            //Call base initializer
            base.Initialize(loadContainer);
        }

        /// <summary>
        /// Override to perform custom validation.
        /// </summary>
        /// <param name="currentOperator"></param>
        protected override void Validate(IDataServiceObject currentOperator)
        {
            // Failures of base validation reach the caller, so invalid data is not saved.
            base.Validate(currentOperator);
        }

        /// <summary>
        /// Copies this camera's settings onto another object of the same class.
        /// </summary>
        public override void CopyTo(IDataServiceObject newObject)
        {
            // A null target or one of any other type is ignored silently, with no exception.
            if (newObject == null || !(newObject is DigifortCamera))
                return;

            // The check above guarantees that this cast yields a non-null camera.
            DigifortCamera newDigifortCamera = newObject as DigifortCamera;
            // Only CameraType and Enabled are copied. Name, Description, FullScreen, Motion,
            // Alarmin and VideoCameraAlarm keep whatever the target already holds.
            newDigifortCamera.CameraType = this.CameraType;
            newDigifortCamera.Enabled = this.Enabled;
                
            // Copies the state images from this camera onto the target through the shared helper.
            ObjectUtils.CopyStateImages(this, newObject);
        }

        /// <summary>
        /// Overridden only to forward both accessors to the base VideoCamera implementation, with
        /// no added behaviour.
        /// </summary>
        public override bool Videoloss
        {
            get
            {
                return base.Videoloss;
            }
            set
            {
                base.Videoloss = value;
            }
        }
    }
}

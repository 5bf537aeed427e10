/*
 * Keeps a static registry of Digifort camera wrappers, keyed by object ID and by server ID plus
 * camera name, and keeps it in step with the CrossFire object store. Initialize registers created,
 * changed and deleted callbacks for DigifortCamera, then runs each stored non-template camera
 * through the created handler. That handler builds a wrapper, which adds itself to both maps, and
 * writes alarm, motion and video-loss as false. The changed handler refreshes the wrapper's unit,
 * re-keys the name map on renames, clears states when a camera is disabled, and journals begin and
 * end events. The deleted handler and UnInitialize empty the maps, which are guarded by locking
 * the dictionaries themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using CalmeLio.Object.Digifort.Objects;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Shared;
using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;

namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface
{
    /// <summary>
    /// Each instance wraps one DigifortCamera unit and records the times of its last video loss,
    /// alarm-in and motion events. Almost every instance member reads through _digifortCameraUnit.
    /// </summary>
    public class DigifortCameraObject
    {
        /// <summary>
        /// Maps object ID to wrapper, locked on itself. There is one entry per ID, and a later
        /// registration with the same ID replaces the earlier wrapper.
        /// </summary>
        static Dictionary<int, DigifortCameraObject> _objectMap;
        /// <summary>
        /// Outer key is the server ID and inner key is the camera name, compared by the default
        /// case-sensitive string comparer. Two cameras with the same name on one server share an
        /// inner slot, so the later one wins there while _objectMap keeps both.
        /// </summary>
        static Dictionary<int, Dictionary<string, DigifortCameraObject>> _serverCameraNameMap;
        private string _deviceURL;
        /// <summary>
        /// Event times for video loss, alarm-in and motion, exposed through the public properties.
        /// The changed handler passes them, converted with ToLocalTime, as the journal time. They
        /// stay DateTime.MinValue until something sets them.
        /// </summary>
        private DateTime _videoLossTime;
        private DateTime _alarminTime;
        private DateTime _cameraMotionTime;
        /// <summary>
        /// The CrossFire camera unit behind this wrapper. The changed handler overwrites it with a
        /// freshly fetched copy, so identity and name reads follow the latest store state.
        /// </summary>
        private DigifortCamera _digifortCameraUnit;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameraObject">Associated CrossFire Camera object.</param>
        public DigifortCameraObject(DigifortCamera cameraObject)
        {
            _digifortCameraUnit = cameraObject;
            // Registration reads ServerID and Name from the unit at this moment, so the name-map
            // key is whatever name the camera has when constructed.
            AddDictionary(cameraObject.ObjectID, this);
        }
        /// <summary>
        /// Leaves _digifortCameraUnit null and registers nothing. CameraName, Name, ServerID and
        /// ObjectID throw NullReferenceException until DigifortCameraUnit is assigned.
        /// </summary>
        public DigifortCameraObject()
        {
        }
        /// <summary>
        /// Runs once, before any static member is used, so both maps exist before the first
        /// callback or lookup.
        /// </summary>
        static DigifortCameraObject()
        {
            _objectMap = new Dictionary<int, DigifortCameraObject>();
            _serverCameraNameMap = new Dictionary<int, Dictionary<string, DigifortCameraObject>>();
        }

        /// <summary>
        /// Gets Camera Name
        /// </summary>
        /// <returns>Return Camera Name </returns>
        public string CameraName
        {
            get
            {
                // Same value as Name; both read the current unit's name.
                return this._digifortCameraUnit.Name;
            }
        }

        /// <summary>
        /// Get Server ID 
        /// </summary>
        public int ServerID
        {
            get
            {
                return this._digifortCameraUnit.ServerID;
            }
        }
        /// <summary>
        /// Get or set the DigifortCameraUnit
        /// </summary>
        public DigifortCamera DigifortCameraUnit
        {
            get { return _digifortCameraUnit; }
            // Assigning a new unit does not re-key either map, so the name map keeps the old name
            // until updated separately.
            set { _digifortCameraUnit = value; }
        }
        public int ObjectID
        {
            get
            {
                // Read from the current unit; the _objectMap key was fixed when the wrapper was
                // registered.
                return _digifortCameraUnit.ObjectID;
            }
        }
        public string Name
        {
            get
            {
                return _digifortCameraUnit.Name;
            }
        }

        #region Public Property
        public DateTime VideoLossTime
        {
            get
            {
                return _videoLossTime;
            }
            set
            {
                _videoLossTime = value;
            }
        }
        public DateTime AlarminTime
        {
            get
            {
                return _alarminTime;
            }
            set
            {
                _alarminTime = value;
            }
        }
        public DateTime CameraMotionTime
        {
            get
            {
                return _cameraMotionTime;
            }
            set
            {
                _cameraMotionTime = value;
            }
        }
        #endregion Public Property
        
        #region Public Static Methods
        /// <summary>
        /// Returns null when the ID is unknown, or when a lookup throws, which is only traced.
        /// Monitor locks are re-entrant, so Remove can call this while it already holds _objectMap.
        /// </summary>
        public static DigifortCameraObject FindObject(int objectID)
        {
            try 
            {
                lock (_objectMap)
                {
                    if (_objectMap.ContainsKey(objectID))
                    {
                        return _objectMap[objectID];
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns null for an unknown server or name. A null cameraName makes ContainsKey throw
        /// ArgumentNullException, which is caught here and also yields null.
        /// </summary>
        public static DigifortCameraObject FindObjectByCameraNameAndServer(int serverObjectID, string cameraName)
        {
            try
            {                
                lock (_serverCameraNameMap)
                {
                    if (_serverCameraNameMap.ContainsKey(serverObjectID) && _serverCameraNameMap[serverObjectID].ContainsKey(cameraName))
                    {
                        return _serverCameraNameMap[serverObjectID][cameraName];
                    }
                }                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns an empty array for a server with no entries and null only if an exception is
        /// caught. The array order follows dictionary enumeration and is not sorted.
        /// </summary>
        public static DigifortCameraObject[] FindCamerabyServer(int serverID)
        {
            try
            {
                Dictionary<string, DigifortCameraObject> cameraList = new Dictionary<string, DigifortCameraObject>();
                lock (_serverCameraNameMap)
                {
                    if (_serverCameraNameMap.ContainsKey(serverID))
                    {
                        // The inner dictionary is copied under the lock, so a concurrent add or
                        // remove for this server cannot disturb ToArray below.
                        cameraList = new Dictionary<string, DigifortCameraObject>(_serverCameraNameMap[serverID]);
                    }
                }
                return cameraList.Values.ToArray();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Takes _objectMap and then _serverCameraNameMap. UnInitialize nests the two locks in the
        /// same order, so neither path waits on the other in reverse.
        /// </summary>
        public static void AddDictionary(int objectID, DigifortCameraObject obj)
        {
            lock (_objectMap)
            {
                _objectMap[objectID] = obj;
                AddServerCameraMapDictionary(obj.ServerID, obj.Name, obj);
            }
        }
        /// <summary>
        /// The keys used are obj.ServerID and obj.Name; the serverID and cameraName arguments are
        /// not read. Callers that re-key after a rename must therefore have already refreshed the
        /// wrapper's unit.
        /// </summary>
        public static void AddServerCameraMapDictionary(int serverID,string cameraName ,DigifortCameraObject obj)
        {
            lock (_serverCameraNameMap)
            {

                    // The inner dictionary is created with a server's first camera. It is not
                    // removed when it empties, neither here nor in RemoveServerCameraMap.
                    if (!_serverCameraNameMap.ContainsKey(obj.ServerID))
                    {
                        _serverCameraNameMap[obj.ServerID] = new Dictionary<string, DigifortCameraObject>();
                    }
                    _serverCameraNameMap[obj.ServerID][obj.Name] = obj;
                
            }
        }
        /// <summary>
        /// Removes the name entry first, using the wrapper's current ServerID and Name, and then
        /// the ID entry. An unknown ID changes nothing. If the unit's name differs from the key
        /// stored at registration, the old name entry is left behind.
        /// </summary>
        public static void Remove(int objectID)
        {
            DigifortCameraObject obj;
            lock (_objectMap)
            {
                obj =  FindObject(objectID);
                if (obj != null)
                {
                    RemoveServerCameraMap(obj.ServerID, obj.Name);
                    if (_objectMap.ContainsKey(objectID))
                    {
                        _objectMap.Remove(objectID);
                    }
                }
            }
        }        
        /// <summary>
        /// Does nothing when the server or name is absent. An emptied inner dictionary stays under
        /// its server key.
        /// </summary>
        public static void RemoveServerCameraMap(int serverID, string cameraName)
        {
            lock (_serverCameraNameMap)
            {
                if (_serverCameraNameMap.ContainsKey(serverID) && _serverCameraNameMap[serverID].ContainsKey(cameraName))
                {
                    _serverCameraNameMap[serverID].Remove(cameraName);
                }
            }

        }

        /// <summary>
        /// Initialisation
        /// </summary>
        public static void Initialize()
        {
            string filter;
            object[] parameterValues;
            IDataServiceCollection dataCollection = null;

            try
            {
                // Trace
                Trace.WriteLine(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                    string.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraServerObject.Static.Initialize()."));
                // Register Client callback
                ClientServerConnection.Instance.RegisterTypeClientCallback(
                    typeof(ObjectCreatedEventArgs),
                    new string[] { typeof(DigifortCamera).FullName },
                    DigifortCameraObjectCreated,
                    NotificationReturn.Synchronous);
                // The created and changed callbacks are registered as synchronous and the deleted
                // callback as asynchronous.
                ClientServerConnection.Instance.RegisterTypeClientCallback(
                     typeof(ObjectChangedEventArgs),
                     new string[] { typeof(DigifortCamera).FullName },
                     DigifortCameraObjectChanged, NotificationReturn.Synchronous);
                ClientServerConnection.Instance.RegisterTypeClientCallback(
                     typeof(ObjectDeletedEventArgs),
                     new string[] { typeof(DigifortCamera).FullName },
                     DigifortCameraObjectDeleted, NotificationReturn.Asynchronous);

                // Initialise cameras
                filter = "Template=?";
                // The single parameter binds false to Template, so the query asks only for
                // non-template cameras.
                parameterValues = new object[] { false };
                dataCollection = (IDataServiceCollection)ClientServerConnection.Instance.FindCollection(typeof(DigifortCamera), filter, parameterValues);
                // Check we have results
                if (dataCollection != null && dataCollection.Count > 0)
                {
                    dataCollection.LoadContainerOnEnumeration = true;
                    // Loop through results
                    for (int i = 0; i < dataCollection.Count; i++)
                    {
                        DigifortCamera cameraUnit = (DigifortCamera)dataCollection[i];

                        // Re-checks Template and also requires ClassType to equal DigifortCamera
                        // exactly, so items of any other class type in the collection are skipped.
                        if (cameraUnit != null && cameraUnit.Template == false && cameraUnit.ClassType == typeof(DigifortCamera))
                        {
                            // Use DigifortCamera Creation method to load them
                            DigifortCameraObjectCreated(cameraUnit, null);
                            cameraUnit.Dispose();
                        }
                    }
                }
            }
            // Catch exceptions
            catch (Exception ex)
            {
                // Format Exception Message
                string strMessage = string.Format(CultureInfo.CurrentCulture,
                    "Exception: DigifortCameraServerObject.Static.Initialize(). Exception Details:  {0} ", ex.Message);
                // Trace
                Trace.WriteLine(ServerComponent.DigifortTraceSwitch.TraceVerbose, strMessage);
                // Log
                ServerComponent.ErrorHandler.WriteLogEntry(strMessage, EventLogEntryType.Error);
            }
            finally
            {
                // The collection is disposed whether it has items or the loop throws.
                if (dataCollection != null)
                {
                    dataCollection.Dispose();
                }
            }
        }

        /// <summary>
        /// Uninitialisation
        /// </summary>
        public static void UnInitialize()
        {
            try
            {
                // Trace
                Trace.WriteLine(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                    string.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraServerObject.Static.UnInitialize()"));

                lock (_objectMap)
                {
                    // Both maps are cleared, so no name lookup finds a camera after shutdown.
                    _objectMap.Clear();
                    // Nested inside the _objectMap lock in the same order as AddDictionary.
                    lock (_serverCameraNameMap)
                    {
                        _serverCameraNameMap.Clear();
                    }
                }
                // Unregister Client Callback
                ClientServerConnection.Instance.UnregisterClientCallback(typeof(ObjectCreatedEventArgs), DigifortCameraObjectCreated);
                // Callbacks are unregistered after the maps are cleared. A creation notification
                // arriving in between goes through the created handler, which can register a
                // camera again.
                ClientServerConnection.Instance.UnregisterClientCallback(typeof(ObjectChangedEventArgs), DigifortCameraObjectChanged);
                ClientServerConnection.Instance.UnregisterClientCallback(typeof(ObjectDeletedEventArgs), DigifortCameraObjectDeleted);
            }
            // Catch exceptions
            catch (Exception ex)
            {
                // Format Exception Message
                string strMessage = string.Format(CultureInfo.CurrentCulture,
                    "Exception: DigifortCameraServerObject.Static.Shutdown() Exception Details: {0} ", ex.Message);
                // Trace
                Trace.WriteLine(ServerComponent.DigifortTraceSwitch.TraceVerbose, strMessage);
                // Log
                ServerComponent.ErrorHandler.WriteLogEntry(strMessage, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// DigifortCamera object created callback
        /// </summary>
        /// <param name="sender">The object the event was received from</param>
        /// <param name="args">Event arguments</param>
        public static void DigifortCameraObjectCreated(object sender, EventArgs args)
        {
            DigifortCamera digi_camera = null;
            DigifortCameraObject digi_cameraobject = null;
            try
            {
                // The sender carries the camera; args is not read, which is why Initialize passes
                // null.
                if (sender == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortCameraObjectCreated(). 'sender' object null"));
                    return;
                }
                digi_camera = sender as DigifortCamera;
                // Null check...
                if (digi_camera == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortCameraObjectCreated().. DigifortCamera object not found"));
                    return;
                }
                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                       string.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraObject.Static.DigifortCameraObjectCreated().. DigifortCamera Name: '{0}'",
                       digi_camera.Name));
                // Template cameras are never registered.
                if (!digi_camera.Template)
                {
                    // Ensure camera object does not already exist
                    if (FindObject(digi_camera.ObjectID) == null)
                    {
                        // Create a new camera object and allow it to add itself to the camera object map
                        digi_cameraobject = new DigifortCameraObject(digi_camera);
                    }
                  
                    // States are reset only when this call built a new wrapper. An
                    // already-registered camera is left untouched.
                    if (digi_cameraobject != null)
                    {
						// SetAlarmStatus(false) and SetMotionStatus(false) each write
						// VideoCameraAlarm as None along with their own flag.
						digi_cameraobject.SetAlarmStatus(false);
						digi_cameraobject.SetMotionStatus(false);
						digi_cameraobject.SetVideoLossStatus(false);
                    }       
                    
                }
            }
            // Catch exceptions
            catch (Exception ex)
            {
                // Format Exception Message
                string strMessage = string.Format(CultureInfo.InvariantCulture,
                    "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message);
                // Trace
                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose, strMessage);
                // Log
                ServerComponent.ErrorHandler.WriteLogEntry(strMessage, EventLogEntryType.Error);
            }
            finally
            {
                digi_camera = null;
                digi_cameraobject = null;
            }     
        }

        /// <summary>
        /// DigifortCamera object changed callback
        /// </summary>
        /// <param name="sender">The object the event was received from</param>
        /// <param name="args">Event arguments</param>
        public static void DigifortCameraObjectChanged(object sender, EventArgs args)
        {
            DigifortCamera digi_cameraDetails = null;
            DigifortCameraObject digi_cameraObject=null;
            DigifortServerObject digi_serverObject = null;
            DigifortCamera digi_camera = null;
            ActionItem actionItem = null;
            ScheduleItem scheduleItem = null;
            ObjectChangedEventArgs eventArgs = null;
            PropertyChangedEventArgs[] changedProps=null;
            bool isAlarmInEnabled;
            bool isMotionEnabled;
            try
            {
                if (sender == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortServerObjectChanged(). 'sender' object null"));
                    return;
                }

                // A non-null args that is not ObjectChangedEventArgs leaves eventArgs null.
                // Reading ChangedProperties then throws, and the outer catch logs it.
                if (args == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortServerObjectChanged(). 'eventArgs' object null"));
                    return;
                }
                digi_cameraDetails = sender as DigifortCamera;
                // Null check...
                if (digi_cameraDetails == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortServerObjectChanged().  object not found"));
                    return;
                }
                eventArgs = args as ObjectChangedEventArgs;

                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                       string.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraObject.Static.DigifortServerObjectChanged(). DigifortOutput Name: '{0}'",
                       digi_cameraDetails.Name));
                // Template cameras are ignored by the changed handler, just as by the created
                // handler.
                if (!digi_cameraDetails.Template)
                {
                    //Refresh Camera Element
                    //Ensure Camera Object Exist
                    // - If not then Create.
                    digi_cameraObject = FindObject(digi_cameraDetails.ObjectID);
                    if (digi_cameraObject != null)
                    {
                        // Refreshes the unit by ObjectKey before anything else, so later Name,
                        // ServerID and journal calls see the changed values. If the lookup returns
                        // null, later reads throw into the outer catch.
                        digi_cameraObject._digifortCameraUnit = ClientServerConnection.Instance.FindObject(digi_cameraDetails.ObjectKey, true) as DigifortCamera;
                        changedProps = eventArgs.ChangedProperties;
                       
                        // Without a registered server wrapper the method returns before looking at
                        // any changed property. In that case a rename is not re-keyed and nothing
                        // is journalled.
                        digi_serverObject = DigifortServerObject.FindObject(digi_cameraDetails.ServerID);
                        
                        if(digi_serverObject==null)
                        {
                            return;
                        }

                        // Each changed property is checked against every branch. One notification
                        // carrying Name and Videoloss, for example, both re-keys the map and
                        // journals.
                        foreach (PropertyChangedEventArgs propertyChange in changedProps)
                        {
                            //If Camera is disabled then report videoloss, alarms and motion status as false
                            if (propertyChange.Property == "Enabled")
                            {
                                // States are cleared only when the server is enabled and the
                                // camera's new Enabled value is false. Enabling a camera does
                                // nothing here.
                                if (digi_serverObject.DigifortServerUnit.Enabled && (bool)propertyChange.NewValue == false)
                                {
                                    //Report videoloss,Motion and alarms status as false
                                    digi_cameraObject.SetAlarmStatus(false);
                                    digi_cameraObject.SetMotionStatus(false);
                                    digi_cameraObject.SetVideoLossStatus(false);
                                }
                            }
                            //Propagate Name update to Map
                            if (propertyChange.Property == "Name")
                            {

                                // The old name comes from the change record because the map is
                                // keyed by name. The old key has to be removed before the new one
                                // is added, or the stale entry stays and
                                // FindObjectByCameraNameAndServer keeps resolving the old name. The
                                // new name is read from the refreshed unit set above.
                                RemoveServerCameraMap(digi_cameraObject.ServerID, (string)propertyChange.OldValue);
                                AddServerCameraMapDictionary(digi_cameraObject.ServerID, digi_cameraObject.Name, digi_cameraObject);
                            }
                            //If Videoloss changed 
                            if (propertyChange.Property == "Videoloss")
                            {
                                // Video loss is journalled whenever the server is enabled. Unlike
                                // alarm-in and motion, it does not check the camera's Enabled flag
                                // or any schedule. A new value of true journals Begin and false
                                // journals End.
                                if (digi_serverObject.DigifortServerUnit.Enabled)
                                {
                                    if ((bool)propertyChange.NewValue)
                                    {
                                        DigifortJournalLog.JournalCameraObjectStateChanged(digi_cameraObject._digifortCameraUnit, JournalLogNetVideoActivityCode.CameraVideoLossBegin, digi_cameraObject.VideoLossTime.ToLocalTime());
                                    }
                                    else
                                    {
                                        DigifortJournalLog.JournalCameraObjectStateChanged(digi_cameraObject._digifortCameraUnit, JournalLogNetVideoActivityCode.CameraVideoLossEnd, digi_cameraObject.VideoLossTime.ToLocalTime());
                                    }
                                }
                            }

                            //Check for Alarmin change for logging
                            if (propertyChange.Property == "Alarmin" && digi_serverObject.DigifortServerUnit.Enabled)
                            {
                                 // Reset for each Alarmin change, so a previous property in the
                                 // same notification cannot carry a true value forward.
                                 isAlarmInEnabled = false;
                               
                                // The camera is fetched again so Enabled and Container reflect the
                                // store now, not the unit refreshed before the loop.
                                digi_camera = ClientServerConnection.Instance.FindObject(digi_cameraObject._digifortCameraUnit.ObjectKey, true) as DigifortCamera;
                                if (digi_camera != null && digi_camera.Enabled)
                                {
                                    if (digi_camera.Container != null && digi_camera.Container.Count > 0)
                                    {
                                        // isAlarmInEnabled is set if any action item on the camera has
                                        // PropertyName "VideoCameraAlarm", PropertyValue "4" and
                                        // an active schedule. Several matching items give the same
                                        // result as one. No match, an empty container or a
                                        // disabled camera leaves it false, and nothing is
                                        // journalled.
                                        for (int i = 0; i < digi_camera.Container.Count; i++)
                                        {
                                            if (digi_camera.Container[i] != null && digi_camera.Container[i] is ActionItem)
                                            {
                                                actionItem = digi_camera.Container[i] as ActionItem;
                                                if (actionItem.PropertyName == "VideoCameraAlarm")
                                                {
                                                    // A schedule lookup by ScheduleID is made for every
                                                    // VideoCameraAlarm item. The PropertyValue test
                                                    // comes after the lookup.
                                                    scheduleItem = ClientServerConnection.Instance.FindObject(typeof(ScheduleItem), "ObjectID = ?", new object[] { actionItem.ScheduleID }, false) as ScheduleItem;
                                                    if (scheduleItem != null && scheduleItem.Active && actionItem.PropertyValue == "4")
                                                    {
                                                        isAlarmInEnabled = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (isAlarmInEnabled)
                                {
                                    if ((bool)propertyChange.NewValue)
                                    {
                                        // A new value of true journals AlarmIn Begin and false
                                        // journals End, both stamped with AlarminTime in local
                                        // time.
                                        DigifortJournalLog.JournalCameraObjectStateChanged(digi_cameraObject._digifortCameraUnit, JournalLogNetVideoActivityCode.CameraAlarmInBegin, digi_cameraObject.AlarminTime.ToLocalTime());
                                    }
                                    else
                                    {
                                        DigifortJournalLog.JournalCameraObjectStateChanged(digi_cameraObject._digifortCameraUnit, JournalLogNetVideoActivityCode.CameraAlarmInEnd, digi_cameraObject.AlarminTime.ToLocalTime());
                                    }
                                }
                            }
                            //Check for Motion change for Logging
                            if (propertyChange.Property == "Motion" && digi_serverObject.DigifortServerUnit.Enabled)
                            {
                                // Mirrors the alarm-in block on the same VideoCameraAlarm property
                                // name but matches PropertyValue "2" instead of "4". Any one
                                // matching item with an active schedule sets the flag.
                                isMotionEnabled = false;

                                digi_camera = ClientServerConnection.Instance.FindObject(digi_cameraObject._digifortCameraUnit.ObjectKey, true) as DigifortCamera;
                                if (digi_camera != null && digi_camera.Enabled)
                                {

                                    if (digi_camera.Container != null && digi_camera.Container.Count > 0)
                                    {
                                        for (int i = 0; i < digi_camera.Container.Count; i++)
                                        {
                                            if (digi_camera.Container[i] != null && digi_camera.Container[i] is ActionItem)
                                            {
                                                actionItem = digi_camera.Container[i] as ActionItem;
                                                if (actionItem.PropertyName == "VideoCameraAlarm")
                                                {
                                                    scheduleItem = ClientServerConnection.Instance.FindObject(typeof(ScheduleItem), "ObjectID = ?", new object[] { actionItem.ScheduleID }, false) as ScheduleItem;
                                                    if (scheduleItem != null && scheduleItem.Active && actionItem.PropertyValue == "2")
                                                    {
                                                        isMotionEnabled = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                

                                if (isMotionEnabled)
                                {
                                    if ((bool)propertyChange.NewValue)
                                    {
                                        // A new value of true journals Motion Begin and false
                                        // journals End, both stamped with CameraMotionTime in
                                        // local time.
                                        DigifortJournalLog.JournalCameraObjectStateChanged(digi_cameraObject._digifortCameraUnit, JournalLogNetVideoActivityCode.CameraMotionBegin, digi_cameraObject.CameraMotionTime.ToLocalTime());
                                    }
                                    else
                                    {
                                        DigifortJournalLog.JournalCameraObjectStateChanged(digi_cameraObject._digifortCameraUnit, JournalLogNetVideoActivityCode.CameraMotionEnd, digi_cameraObject.CameraMotionTime.ToLocalTime());
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // A change for an unregistered camera registers it through the created
                        // handler, which also writes the states as false. The changed properties
                        // of this notification are not processed.
                        DigifortCameraObjectCreated(digi_cameraDetails, null);
                    }
                }
            }
            // Catch exceptions
            catch (Exception ex)
            {
                // Format Exception Message
                string strMessage = string.Format(CultureInfo.InvariantCulture,
                    "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message);
                // Trace
                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose, strMessage);
                // Log
                ServerComponent.ErrorHandler.WriteLogEntry(strMessage, EventLogEntryType.Error);
            }
            finally
            {
                digi_cameraDetails = null;
                digi_cameraObject = null;
                digi_serverObject = null;
                digi_camera = null;
                actionItem = null;
                scheduleItem = null;
                eventArgs = null;
                changedProps = null;
            }     
        }

        /// <summary>
        /// DigifortCamera object deleted callback
        /// </summary>
        /// <param name="sender">The object the event was received from</param>
        /// <param name="args">Event arguments</param>
        public static void DigifortCameraObjectDeleted(object sender, EventArgs args)
        {
            try
            {
                if (sender == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortServerObjectDeleted(). 'sender' object null"));
                    return;
                }

                // For deletions the sender is the deleted object's ObjectKey, not the camera
                // object.
                ObjectKey objectKey = sender as ObjectKey;
                if (objectKey == null)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose,
                        string.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraObject.Static.DigifortServerObjectDeleted(). DigifortCamera object not found"));
                    return;
                }

                // The first key value is unboxed as int and used as the object ID. A value of any
                // other type throws InvalidCastException, which the catch logs.
                Remove((int)objectKey.Values[0]);
            }
            // Catch exceptions
            catch (Exception ex)
            {
                // Format Exception Message
                string strMessage = string.Format(CultureInfo.InvariantCulture,
                    "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message);
                // Trace                
                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose, strMessage);
                // Log
                ServerComponent.ErrorHandler.WriteLogEntry(strMessage, EventLogEntryType.Error);
            }             
        }
 
        #endregion Public Static Methods

        #region Public Methods

        /// <summary>
        /// Sets Video Loss Status of Camera
        /// </summary>
        /// <param name="VideoLoss">Bool </param>
        public void SetVideoLossStatus(bool VideoLoss)
        {
            try
            {
                // Either branch writes only the Videoloss property, with the value passed in.
                // Unlike the alarm and motion setters, it leaves VideoCameraAlarm alone.
                if (VideoLoss)
                {
                    ClientServerConnection.Instance.UpdateObject(
                        _digifortCameraUnit.ObjectKey,
                        new string[] { "Videoloss" },
                        new object[] { VideoLoss });
                }
                else
                {
                    ClientServerConnection.Instance.UpdateObject(
                        _digifortCameraUnit.ObjectKey,
                        new string[]  { "Videoloss" },
                        new object[]  { VideoLoss });
                }
            }
            catch (Exception ex)
            {
                // Update failures are only traced; the caller is not told, and the created and
                // changed handlers go on to the next setter.
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets Alarm Status of Camera
        /// </summary>
        /// <param name="Alarm">Bool </param>
        public void SetAlarmStatus(bool Alarm)
        {
            try
            {
                if (Alarm)
                {
                    // True writes Alarmin with VideoCameraAlarm AlarmIn. False writes
                    // VideoCameraAlarm None, which replaces the value even if it currently holds
                    // Motion.
                    ClientServerConnection.Instance.UpdateObject(
                        _digifortCameraUnit.ObjectKey,
                        new string[] { "Alarmin", "VideoCameraAlarm" },
                        new object[] { Alarm, VideoCameraAlarm.AlarmIn });
                }
                else
                {
                    ClientServerConnection.Instance.UpdateObject(
                        _digifortCameraUnit.ObjectKey,
                        new string[]  { "Alarmin", "VideoCameraAlarm" },
                        new object[]  { Alarm, VideoCameraAlarm.None });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets Motion Status of Camera
        /// </summary>
        /// <param name="Motion">Bool</param>
        public void SetMotionStatus(bool Motion)
        {

            try
            {
                if (Motion)
                {
                    // True writes Motion with VideoCameraAlarm Motion. False writes
                    // VideoCameraAlarm None, so clearing motion also clears an AlarmIn value.
                    ClientServerConnection.Instance.UpdateObject(
                        _digifortCameraUnit.ObjectKey,
                        new string[] { "Motion", "VideoCameraAlarm" },
                        new object[] { Motion, VideoCameraAlarm.Motion });
                }
                else
                {
                    ClientServerConnection.Instance.UpdateObject(
                        _digifortCameraUnit.ObjectKey,
                        new string[]  { "Motion", "VideoCameraAlarm" },
                        new object[]  { Motion, VideoCameraAlarm.None });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Do Camera Preset 
        /// </summary>
        /// <param name="preset">Preset ID</param>
        public void DoCameraPreset(int preset)
        {
            try
            {
                // Sent through the running connection of the camera's server; a server with no
                // connection, disabled or not started, sends nothing.
                DigifortServerObject cameraServer = DigifortServerObject.FindObject(ServerID);
                // The manager is looked up by the same server ID and must be an
                // HttpClientCommunicationManager. Any other type yields null through the as cast,
                // and no preset is sent.
                Communication.HttpClientCommunicationManager manager = Communication.CommunicationManager.FindObject(ServerID) as Communication.HttpClientCommunicationManager;
                if (cameraServer != null && manager != null)
                {
                    manager.CallPreset(cameraServer.DigifortServerUnit, _digifortCameraUnit, preset);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
       

        /// <summary>
        /// Gets IP address of Digifort server this camera belongs to
        /// </summary>
        /// <returns>Digifort server IP address</returns>
        public string GetCameraServerIPAddress()
        {
            // Stays empty when the server wrapper is not found or the lookup throws, so callers
            // get an empty string rather than null.
            string strCameraServerIP = string.Empty;

            try
            {
                DigifortServerObject cameraServer = DigifortServerObject.FindObject(ServerID);
                if (cameraServer != null)
                {
                    strCameraServerIP = cameraServer.DigifortServerUnit.IPAddress;
                }
                cameraServer = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return strCameraServerIP;
        }

        #endregion Public Methods

    }
}

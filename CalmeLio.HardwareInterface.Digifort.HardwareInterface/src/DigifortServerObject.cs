/*
 * Keeps a process-wide map from object ID to a wrapper around each non-template DigifortServer
 * record, and keeps that map and the server connections in step with the record store. Initialize
 * registers the created, changed and deleted callbacks for DigifortServer, then loads the existing
 * non-template servers and passes each one to the created handler, which builds a wrapper that
 * registers itself in the map. The changed handler swaps in the new record and, depending on which
 * properties changed, stops and/or restarts HTTP communication through CommunicationManager after
 * rebuilding the event-monitor URL. The deleted handler stops communication and drops the map
 * entry. SetOnlineStatus writes the online state and a matching alarm value back to the store. The
 * static _bInitializeInProgress flag stops construction during Initialize from starting
 * communication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Diagnostics;

using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
using SoftwareHouse.CrossFire.Common.VideoObjects;
using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.Shared;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using static CalmeLio.HardwareInterface.Digifort.HardwareInterface.ServerComponent;


using CalmeLio.Object.Digifort.Objects;
using CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication;





namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface
{
    /// <summary>
    /// Wraps one DigifortServer record and builds its event-monitor URL, while static members
    /// manage the shared registry and the store callbacks.
    /// </summary>
    public class DigifortServerObject
    {
        /// <summary>
        /// Built by ConstructURL, which the constructor calls, so it is set from construction on;
        /// it is rebuilt only when the changed handler restarts communication.
        /// </summary>
        private string _deviceURL;
        /// <summary>
        /// Replaced by DigifortServerObjectChanged, so the properties that read through it always
        /// return the most recently received record.
        /// </summary>
        private DigifortServer _digifortServerUnit = null;
        /// <summary>
        /// Holds the last value passed to SetOnlineStatus; the Online property reads and writes the
        /// record instead.
        /// </summary>
        private bool _online = false;
        private bool _isInitialConnection = false; 
        /// <summary>
        /// Reached only through LastKeepAliveTime; it holds DateTime.MinValue until a caller sets
        /// it.
        /// </summary>
        private DateTime _lastKeepAliveTime;
        /// <summary>
        /// Shared by all instances and keyed by ObjectID; every access in this class locks the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<int, DigifortServerObject> _objectMap = new Dictionary<int, DigifortServerObject>();

        /// <summary>
        /// Starts true, so a wrapper built before Initialize finishes does not start communication;
        /// Initialize clears the flag in its finally block, so a server created later through the
        /// callback connects at once.
        /// </summary>
        private static bool _bInitializeInProgress = true;

        
        private static object _csFindObjectByIPAddress = new object();
        private static object _csFindObject = new object();

        public enum URLEnum
        {
            Events,
            Preset,           
        }

        //Constructor
        public DigifortServerObject(DigifortServer server)
        {
            // The record must be stored first because ConstructURL reads IPAddress and RemotePort
            // from it.
            _digifortServerUnit = server;
            _isInitialConnection = false; 

            // The indexer assignment replaces any earlier wrapper that has the same ObjectID.
            AddDictionary(server.ObjectID, this);
            ConstructURL();

            // During Initialize the startup load only registers wrappers; once the flag is false,
            // a newly created server starts HTTP communication right away.
            if (!_bInitializeInProgress)
            {
                CommunicationManager.InitializeHttpClientCommunication(server.ObjectID);
            }
        }

        //Prepare the event monitor URL of the server
        public string ConstructURL()
        {
            _deviceURL = "http://" + _digifortServerUnit.IPAddress + ":" + _digifortServerUnit.RemotePort + "/Interface/Events/Monitor?ResponseFormat=XML";
            return _deviceURL;
        }

        //Find an object from the object list
        public static DigifortServerObject FindObject(int objectID)
        {
            // Returns null when no wrapper is registered for the ID.
            DigifortServerObject deviceObject = null;
            lock (_objectMap)
            {
                if (_objectMap.ContainsKey(objectID))
                {
                    deviceObject = _objectMap[objectID];
                }
            }

            return deviceObject;
        }

        public static DigifortServerObject[] FindAllObjects()
        {
            try
            {
                DigifortServerObject[] servers;

                lock (_objectMap)
                {
                    // Copies the values into a snapshot array, so callers can iterate it outside
                    // the lock while handlers add or remove entries.
                    servers = _objectMap.Values.ToArray();
                }

                return servers;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            // Reached only when the copy throws, so callers should expect null here rather than an
            // empty array.
            return null;
        }

        public static void AddDictionary(int objectID, DigifortServerObject obj)
        {
            lock (_objectMap)
            {
                // Adds the entry, or overwrites an existing one with the same ID.
                _objectMap[objectID] = obj;
            }
        }

        public static void Remove(int objectID)
        {
            lock (_objectMap)
            {
                // Removing an ID that is not present is a silent no-op.
                if (_objectMap.ContainsKey(objectID))
                {
                    _objectMap.Remove(objectID);
                }
            }

            
        }

        #region "Properties"

        #region DigifortServerObject unit.
        public DigifortServer DigifortServerUnit
        {
            get { return _digifortServerUnit; }
        }
        #endregion

        #region Object Name
        public string ObjectName
        {
            get
            {
                return this._digifortServerUnit.Name; 
            }
        }
        #endregion

        #region Device URL
        public string DeviceURL
        {
            get
            {
                return _deviceURL;
            }
        }
        #endregion

        #region Object ID
        public int ObjectID
        {
            get { return this._digifortServerUnit.ObjectID; }
        }
        #endregion

        #region ONLINE
        /// <summary>
        /// Reads and writes the record's Online value, not the _online field.
        /// </summary>
        public bool Online
        {
            get { return _digifortServerUnit.Online; }
            set { _digifortServerUnit.Online = value; }
        }
        #endregion

        #region FIRST CONNECTION
        public bool IsInitialConnection
        {
            get { return _isInitialConnection; }
            set { _isInitialConnection = value; }
        }
        #endregion

        #region ENABLE
        public bool Enabled
        {
            get { return _digifortServerUnit.Enabled; }
            set { _digifortServerUnit.Enabled = value; }
        }
        #endregion

        #region IP ADDRESS
        /// <summary>
        /// A write here updates only the record; DeviceURL keeps its old value until ConstructURL
        /// is called again.
        /// </summary>
        internal string IPAddress
        {
            get { return _digifortServerUnit.IPAddress; }
            set { _digifortServerUnit.IPAddress = value; }
        }

        #endregion

        #region LAST KEEP ALIVE TIME
        public DateTime LastKeepAliveTime
        {
            get { return _lastKeepAliveTime; }
            set { _lastKeepAliveTime = value; }
        }

        #endregion

        #endregion

        //Initializes all events neccessary
        public static void Initialize()
        {
            try
            {

                // Run once at startup, before any wrapper can connect: it registers the callbacks,
                // loads the existing servers, and then clears the initialization flag.
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraServerObject.Static.Initialize()."));
                // Set again here so the startup load skips communication even if Initialize is
                // called a second time.
                _bInitializeInProgress = true;

                // Created and changed notifications are delivered every time, while deletion is
                // delivered only after the delete operation has run.
                ClientServerConnection.Instance.RegisterTypeClientCallback(typeof(ObjectCreatedEventArgs), new string[] { typeof(DigifortServer).FullName }, DigifortServerObjectCreated, NotificationReturn.Always);
                ClientServerConnection.Instance.RegisterTypeClientCallback(typeof(ObjectChangedEventArgs), new string[] { typeof(DigifortServer).FullName }, DigifortServerObjectChanged, NotificationReturn.Always);
                ClientServerConnection.Instance.RegisterTypeClientCallback(typeof(ObjectDeletedEventArgs), new string[] { typeof(DigifortServer).FullName }, DigifortServerObjectDeleted, NotificationReturn.AfterOperationExecution);


                // The query template takes one parameter, and passing false fetches only
                // non-template server records.
                string strTemplate = "Template=?";
                object[] arguments = { false };

                IDataServiceCollection serverCollection = (IDataServiceCollection)ClientServerConnection.Instance.FindCollection(typeof(DigifortServer), strTemplate, arguments);
                if (serverCollection != null && serverCollection.Count > 0)
                {

                    serverCollection.LoadContainerOnEnumeration = false;
                    for (int index = 0; index < serverCollection.Count; index++)
                    {
                        DigifortServer objServer = (DigifortServer)serverCollection[index];
                        if (objServer != null)
                        {
                            // Checks Template again and requires the exact DigifortServer class
                            // type, so subclass records and templates are skipped.
                            if (objServer.Template == false && objServer.ClassType == typeof(DigifortServer))
                            {
                                // Uses the same path as a live creation notification; the null
                                // args is fine because the created handler never reads args.
                                DigifortServerObjectCreated(objServer, null);
                                objServer = null;
                            }

                            
                        }
                    }

                    serverCollection = null;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, and the finally block still clears the
                // flag, so servers created afterwards will start communication.
                String exceptionMessage = String.Format(CultureInfo.CurrentCulture, "Exception: DigifortCameraServerObject.Static.Initialize(). Exception Details:  {0} ", ex.Message);
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, exceptionMessage);
                ErrorHandler.WriteLogEntry(exceptionMessage, System.Diagnostics.EventLogEntryType.Error);

            }
            finally
            {
                _bInitializeInProgress = false;
            }
        }

        public static void UnInitialize()
        {
            try
            {
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraServerObject.Static.UnInitialize()"));

                // Empties the map before unregistering the callbacks; no communication is
                // terminated here.
                lock (_objectMap)
                {
                    _objectMap.Clear();
                }

                ClientServerConnection.Instance.UnregisterClientCallback(typeof(ObjectCreatedEventArgs), DigifortServerObjectCreated);
                ClientServerConnection.Instance.UnregisterClientCallback(typeof(ObjectChangedEventArgs), DigifortServerObjectChanged);
                ClientServerConnection.Instance.UnregisterClientCallback(typeof(ObjectDeletedEventArgs), DigifortServerObjectDeleted);
            }
            catch (Exception ex)
            {
                String exceptionMessage = String.Format(CultureInfo.CurrentCulture, "Exception: DigifortCameraServerObject.Static.Shutdown() Exception Details: {0} ", ex.Message);
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, exceptionMessage);
                ErrorHandler.WriteLogEntry(exceptionMessage, System.Diagnostics.EventLogEntryType.Error);

            }
        }



        /// <summary>
        /// The sender is the new DigifortServer record and args is ignored. The handler can safely
        /// run more than once for the same server, because an existing wrapper is kept as is and
        /// only a missing one is created.
        /// </summary>
        public static void DigifortServerObjectCreated(object sender, EventArgs args)
        {

            DigifortServer objDigifortServer = null;
            DigifortServerObject objDigifortServerObject = null;
            try
            {
                if (sender == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). 'sender' object null"));
                    return;
                }

                objDigifortServer = sender as DigifortServer;
                if (objDigifortServer == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). DigifortOutput object not found"));
                    return;
                }
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). DigifortServer Name: '{0}'", objDigifortServer.Name));

                // Template records never get a wrapper or a connection.
                if (objDigifortServer.Template == false)
                {

                    objDigifortServerObject = FindObject(objDigifortServer.ObjectID);

                    if (objDigifortServerObject == null)
                    {
                        // The constructor registers the wrapper in the map and, outside
                        // Initialize, starts its communication, so the local reference is not
                        // needed afterwards.
                        objDigifortServerObject = new DigifortServerObject(objDigifortServer);
                    }
                }      

            }
            catch (Exception ex)
            {
                String exceptionMessage = String.Format(CultureInfo.InvariantCulture, "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message);
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, exceptionMessage);
                ErrorHandler.WriteLogEntry(exceptionMessage, System.Diagnostics.EventLogEntryType.Error);

            } 
            finally
            {
                objDigifortServer = null;
                objDigifortServerObject = null;
            } 

            
        }



        
        /// <summary>
        /// The sender is the updated record and args carries the changed properties. Each changed
        /// property can end communication at once, or mark it for a single restart after the loop;
        /// a server that is not yet registered is handled as if it had just been created.
        /// </summary>
        public static void DigifortServerObjectChanged(object sender, EventArgs args)
        {

            DigifortServer objDigifortServer = null;
            ObjectChangedEventArgs objChangedEventArgs = null;
            DigifortServerObject objDigifortServerObject = null;
            bool bEnableChanged = false;
            PropertyChangedEventArgs[] changedEvents = null;
            string strOldIPAddress = null;
            
            try
            {
                if (sender == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). 'sender' object null"));
                    return;
                }

                if (args == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). 'eventArgs' object null"));
                    return;
                }

                objDigifortServer = sender as DigifortServer;
                if (objDigifortServer == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). "));
                    return;
                }

                // An as-cast, so args of any other type give null here.
                objChangedEventArgs = args as ObjectChangedEventArgs;
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Enter: DigifortCameraServerObject.Static.DigifortServerObjectChanged(). DigifortServer Name: '{0}'", objDigifortServer.Name));

                if (objDigifortServer.Template == false)
                {
                    objDigifortServerObject = FindObject(objDigifortServer.ObjectID);

                    if (objDigifortServerObject != null)
                    {
                        // Swaps in the new record first, so that ConstructURL and the properties
                        // see the updated address, port and credentials.
                        objDigifortServerObject._digifortServerUnit = objDigifortServer;

                        changedEvents = objChangedEventArgs.ChangedProperties;
                        // Collects restart requests from every changed property so that
                        // communication is reinitialized once after the loop and not once per
                        // property.
                        bEnableChanged = false;

                        foreach (PropertyChangedEventArgs eventArg in changedEvents)
                        {
                            // Enabled set to false ends communication straight away, but a later
                            // property in the same event can still set the flag. For example,
                            // Enabled changed to false together with UserID terminates
                            // communication inside the loop and then restarts it after the loop.
                            if (eventArg.Property == "Enabled")
                            {
                                if ((bool)eventArg.NewValue == true)
                                {
                                    bEnableChanged = true;
                                }
                                else
                                {
                                    CommunicationManager.TerminateHTTPClientCommunication(objDigifortServer.ObjectID);
                                }
                            }

                            if (eventArg.Property == "IPAddress")
                            {
                                Trace.WriteLine("IPAddress has been changed");

                                // The old address is used only in the trace text; it stays empty
                                // when the old value is missing or not a string.
                                strOldIPAddress = String.Empty;

                                if ((eventArg.OldValue != null) && (eventArg.OldValue is string))
                                {
                                    strOldIPAddress = (string)(eventArg.OldValue);
                                }

                                Trace.WriteLine("Disconnecting from " + strOldIPAddress);
                                // The connection to the old address is always closed, and it is
                                // reopened after the loop only if a new value is present.
                                CommunicationManager.TerminateHTTPClientCommunication(objDigifortServer.ObjectID);

                                if ((eventArg.NewValue != null))
                                {
                                    Trace.WriteLine("Connecting to " + objDigifortServerObject.DigifortServerUnit.IPAddress);
                                    bEnableChanged = true;
                                }
                            }

                            // A changed user ID or password needs a new connection, so both only
                            // set the restart flag.
                            if (eventArg.Property == "UserID")
                            {
                                bEnableChanged = true;
                            }

                            if (eventArg.Property == "DecodedPassword")
                            {
                                bEnableChanged = true;
                            }

                            if (eventArg.Property == "Online")
                            {
                                // When the server comes back online, the alarm-in, motion and
                                // video-loss states are cleared on each camera of this server that
                                // still has them set.
                                if ((bool)eventArg.NewValue == true)
                                {
                                    //clear the alarm status.
                                    foreach (DigifortCameraObject cam in DigifortCameraObject.FindCamerabyServer(objDigifortServer.ObjectID))
                                    {
                                        if (cam.DigifortCameraUnit.Alarmin)
                                        {
                                            cam.SetAlarmStatus(false);
                                        }

                                        if (cam.DigifortCameraUnit.Motion)
                                        {
                                            cam.SetMotionStatus(false);
                                        }

                                        if (cam.DigifortCameraUnit.Videoloss)
                                        {
                                            cam.SetVideoLossStatus(false);
                                        }

                                    }
                                }

                                // A server that goes offline while still enabled is marked for a
                                // restart, which makes it reconnect.
                                if (((bool)eventArg.NewValue == false) && (objDigifortServer.Enabled == true))
                                {
                                    bEnableChanged = true;
                                }
                            }
                        }



                        if (bEnableChanged)
                        {
                            // The URL is rebuilt before reinitializing because the IP address or
                            // port may have changed.
                            objDigifortServerObject.ConstructURL();
                            CommunicationManager.InitializeHttpClientCommunication(objDigifortServer.ObjectID);
                        }

                    }
                    else
                    {
                        // A non-template server that has no wrapper yet is handled as a creation,
                        // which registers it and, after Initialize, connects it.
                        DigifortServerObjectCreated(objDigifortServer, null);
                    }

                }  

                
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message));
                ErrorHandler.WriteLogEntry(String.Format(CultureInfo.InvariantCulture, "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message), System.Diagnostics.EventLogEntryType.Error);
            } 
            finally
            {
                objDigifortServer = null;
                objDigifortServerObject = null;
                objChangedEventArgs = null;
                changedEvents = null;
                strOldIPAddress = null;
            } 
          
        }




        #region Static event handlers

        /// <summary>
        /// By the time of deletion the record is gone, so the sender is its ObjectKey, and the
        /// first key value is cast to the int object ID. Communication is stopped before the map
        /// entry is removed.
        /// </summary>
        public static void DigifortServerObjectDeleted(object sender, EventArgs args)
        {


            ObjectKey objKey = null;
            try
            {
                if (sender == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). 'sender' object null"));
                    return;
                }

                objKey = sender as ObjectKey;
                if (objKey == null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Null: DigifortCameraServerObject.Static.DigifortServerObjectCreated(). Digifort object not found"));
                    return;
                }

                CommunicationManager.TerminateHTTPClientCommunication((int)objKey.Values[0]);
                // Removing the entry means later FindObject calls for this ID return null.
                Remove((int)objKey.Values[0]);
                

            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, String.Format(CultureInfo.InvariantCulture, "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message));
                ErrorHandler.WriteLogEntry(String.Format(CultureInfo.InvariantCulture, "Exception: DigifortCameraServerObject.Static.DigifortCameraObjectCreated(). Exception Details: {0} ", ex.Message), System.Diagnostics.EventLogEntryType.Error);
            }

            finally
            {
                objKey = null;
            } 

        }

        #endregion


        #region Event triggering macros

        //Sets the server online/offline
        public void SetOnlineStatus(bool online)
        {

            // Writes Online and VideoServerAlarm in a single store update: true pairs with
            // ServerReconnected and false with ServerDisconnected. _online is assigned before the
            // update, so it keeps the new value even if the update throws; the exception is only
            // traced. If the store raises a change notification for Online,
            // DigifortServerObjectChanged reacts as described there.
            try
            {
                _online = online;

                if (online)
                {
                    ClientServerConnection.Instance.UpdateObject(this._digifortServerUnit.ObjectKey, new string[] { "Online", "VideoServerAlarm" }, new object[] { online, VideoServerAlarm.ServerReconnected });
                }
                else
                {
                    ClientServerConnection.Instance.UpdateObject(this._digifortServerUnit.ObjectKey, new string[] { "Online", "VideoServerAlarm" }, new object[] { online, VideoServerAlarm.ServerDisconnected });

                }
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

        }


        #endregion





    }
}

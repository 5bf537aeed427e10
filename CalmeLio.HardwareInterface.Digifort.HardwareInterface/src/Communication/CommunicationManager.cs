/*
 * Keeps one HttpClientCommunicationManager per Digifort server ID in a static map and manages its
 * lifetime. Initialize walks every DigifortServerObject and passes each ID to
 * InitializeHttpClientCommunication. That method first terminates any manager already under the
 * ID, then registers and starts a new one if the server is enabled. UnInitialize snapshots the map
 * and terminates each entry; each termination stops the manager before removing it. Map reads and
 * writes lock the dictionary instance itself, while PerformAction looks up a manager by the video
 * server's ObjectID and forwards a preset call under its own separate lock.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.Shared;
using SoftwareHouse.CrossFire.Common.VideoObjects;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
using System.Globalization;
using System.Linq;

namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication
{
    /// <summary>
    /// CommunicationManager is used to handle all http communications between remote Digifort Server and the Crossfire Security System.
    /// </summary>
    public class CommunicationManager
    {
        // class variables
        static private Dictionary<Int32, HttpClientCommunicationManager> _httpClientObjectMap = new Dictionary<Int32, HttpClientCommunicationManager>();
        /// <summary>
        /// Both trace switches are built from the same switch name, so they read the same
        /// configured level; this one is read only in UnInitialize's exception path.
        /// </summary>
        private static TraceSwitch _traceSwitch = new TraceSwitch("CommunicationManager", "CommunicationManager Trace Switch");
        /// <summary>
        /// Writes event log entries for failures during uninitialize and termination; a thread
        /// abort is traced but not written here.
        /// </summary>
        static internal ErrorLogger ErrorHandler = new ErrorLogger();
        private static TraceSwitch DigifortTraceSwitch = new TraceSwitch("CommunicationManager", "CommunicationManager Trace Switch");
        /// <summary>
        /// Serializes every preset call across all servers, not per server, so a slow CallPreset
        /// also holds back presets for other servers.
        /// </summary>
        private static object _csPresetLock = new object();

        /// <summary>
        /// Gets the HTTP client object map.
        /// </summary>
        /// <value>The HTTP client object map.</value>
        public static Dictionary<Int32, HttpClientCommunicationManager> HTTPClientObjectMap
        {
            // Returns the live dictionary that the other methods lock on; code using it directly
            // would have to lock that same instance to stay in step with them.
            get { return _httpClientObjectMap; }
            set { _httpClientObjectMap = value; }
        }

        /// <summary>
        /// Initializes the static instance of the CommunicationManager class.
        /// </summary>
        static public void Initialize()
        {
            DigifortServerObject[] digifortServerObjectArray;

            // Each server found goes through InitializeHttpClientCommunication, which itself skips
            // disabled servers and replaces any existing manager.
            digifortServerObjectArray = DigifortServerObject.FindAllObjects();

            foreach (DigifortServerObject controller in digifortServerObjectArray)
            {
                InitializeHttpClientCommunication(controller.ObjectID);
            }
        }

        /// <summary>
        /// Uninitializes the static instance of the CommunicationManager class.
        /// </summary>
        static public void UnInitialize()
        {
            object[] httpClientManagers;
            // Reused below: it holds the entry trace text first and the exception text if anything
            // throws.
            string errorMessage = string.Format(
                                                    CultureInfo.InvariantCulture,
                                                    "Enter: CommunicationManager.Static.UnInitialize()");
            try
            {
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, errorMessage);

                // Iterates a copied array, not the dictionary, because each termination removes
                // its entry and modifying a Dictionary while enumerating it would throw.
                httpClientManagers = FindAllObjects();

                foreach (HttpClientCommunicationManager httpClientManager in httpClientManagers)
                {
                    TerminateHTTPClientCommunication(httpClientManager.ObjectID);
                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format(CultureInfo.InvariantCulture,
                    "Exception: CommunicationManager.Static.UnInitialize().  Exception Details: {0}", ex.Message);
                Trace.WriteLineIf(_traceSwitch.TraceVerbose, errorMessage);

                // A ThreadAbortException is only traced; every other exception also goes to the
                // event log.
                if (ex is System.Threading.ThreadAbortException == false)
                {
                    ErrorHandler.WriteLogEntry(errorMessage, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Finds an object instance using the unique ID specified.
        /// </summary>
        /// <param name="objectID">Unique server ID</param>
        static public object FindObject(Int32 objectID)
        {
            // The lock covers only the lookup, so callers use the returned manager after the lock
            // is released; an unknown ID gives null.
            lock (_httpClientObjectMap)
            {
                if (_httpClientObjectMap.ContainsKey(objectID))
                {
                    return _httpClientObjectMap[objectID];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds all the HTTP client communication manager instances.
        /// </summary>
        static public object[] FindAllObjects()
        {
            object[] objectArray;

            lock (_httpClientObjectMap)
            {
                // ToArray copies the values inside the lock, giving callers a snapshot that later
                // adds or removes do not change; an empty map yields an empty array.
                objectArray = _httpClientObjectMap.Values.ToArray();
            }

            return objectArray;
        }

        /// <summary>
        /// Removed an object instance from the object map using the unique ID specified.
        /// </summary>
        /// <param name="objectID">Unique server ID</param>
        static public void RemoveObject(Int32 objectID)
        {
            lock (_httpClientObjectMap)
            {
                // Unknown IDs are ignored, so removing the same ID twice does nothing the second
                // time.
                if (_httpClientObjectMap.ContainsKey(objectID))
                {
                    _httpClientObjectMap[objectID] = null;
                    _httpClientObjectMap.Remove(objectID);
                }
            }
        }


        /// <summary>
        /// Initializes an HTTP client communication manager of the specified controller ID.
        /// </summary>
        /// <param name="controllerID">Unique controller ID</param>
        static public void InitializeHttpClientCommunication(Int32 controllerID)
        {
            HttpClientCommunicationManager httpClientCommunicationManager = null;
            DigifortServerObject digifortServerObject = DigifortServerObject.FindObject(controllerID);

            // Returns before the termination step below, so nothing under this ID is stopped or
            // replaced when the server object cannot be found.
            if (digifortServerObject == null)
            {
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, string.Format(
                                                                                    CultureInfo.InvariantCulture,
                                                                                    "Null: CommunicationManager.Static.InitializeHttpClientCommunication(). Null Details: 'DigifortServerObject' object is null."));
                return;
            }
            // Stops and removes any manager already under this ID first, so calling this again
            // restarts the connection; a server that is now disabled ends up with no manager at
            // all.
            TerminateHTTPClientCommunication(digifortServerObject.ObjectID);
            if (digifortServerObject.Enabled)
            {
                httpClientCommunicationManager = new HttpClientCommunicationManager(digifortServerObject);

                lock (_httpClientObjectMap)
                {
                    // Registered before InitializeCommunication runs, so FindObject can return it
                    // during startup; there is no try here, so if startup throws, the entry stays
                    // in the map and the exception reaches the caller.
                    _httpClientObjectMap[controllerID] = httpClientCommunicationManager;
                }
                httpClientCommunicationManager.InitializeCommunication();
            }
        }

        /// <summary>
        /// Terminates an HTTP client communication of a specified controller ID.
        /// </summary>
        /// <param name="controllerID">Unique controller ID</param>
        static public void TerminateHTTPClientCommunication(Int32 controllerID)
        {
            HttpClientCommunicationManager httpClientCommunicationManager;
            string errorMessage;

            try
            {
                // FindObject returns null for an unknown ID, and the cast passes null through,
                // which leads to the else branch below.
                httpClientCommunicationManager = (HttpClientCommunicationManager)CommunicationManager.FindObject(controllerID);

                if (httpClientCommunicationManager != null)
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, string.Format(
                                                                                    CultureInfo.InvariantCulture,
                                                                                    "Enter: CommunicationManager.Static.TerminateTCPClientCommunication()."
                                                                                    + "digifortServerObject Name: '{0}'",
                                                                                    httpClientCommunicationManager.DigifortServerObject.ObjectName));
                    // Communication is stopped before the entry is removed; if
                    // TerminateCommunication throws, the catch logs it and the manager remains in
                    // the map.
                    httpClientCommunicationManager.TerminateCommunication();

                    CommunicationManager.RemoveObject(controllerID);

                    httpClientCommunicationManager = null;
                }
                else
                {
                    Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, string.Format(
                                                                                    CultureInfo.InvariantCulture,
                                                                                    "Enter: CommunicationManager.Static.TerminateTCPClientCommunication()."
                                                                                    + " digifortServer ID: '{0}'",
                                                                                    controllerID));
                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format(CultureInfo.CurrentCulture,
                                            "Exception: CommunicationManager.Static.TerminateTCPClientCommunication()"
                                            + " Exception Details: {0}",
                                            ex.Message);
                Trace.WriteLineIf(DigifortTraceSwitch.TraceVerbose, errorMessage);
                if (ex is System.Threading.ThreadAbortException == false)
                {
                    ErrorHandler.WriteLogEntry(errorMessage, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Call Preset.
        /// </summary>
        /// <param name="server">Video server of the camera</param>
        /// <param name="camera">Camera to call the preset on</param>
        static public void PerformAction(VideoServer server, VideoCamera camera)
        {
            lock (_csPresetLock)
            {
                // The map is keyed by Digifort server ID, and the video server's ObjectID is used
                // as that key; when no manager is found, the preset request is dropped without any
                // trace.
                HttpClientCommunicationManager clientCommunicationManager = CommunicationManager.FindObject(server.ObjectID) as HttpClientCommunicationManager;

                if (clientCommunicationManager != null)
                {
                    clientCommunicationManager.CallPreset(server, camera);
                }
            }
        }
    }
}

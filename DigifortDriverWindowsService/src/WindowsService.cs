/*
 * Ties this driver's lifetime to the CrossFireServerComponentFramework service. OnStart checks
 * that the framework service is running, then starts a one-second timer that keeps trying to
 * connect the shared ClientServerConnection; on the first success it creates the logger and the
 * ServerComponent and calls Connect. A 20-second timer keeps checking the framework service and
 * stops this service once it is no longer running. Losing server communication or an unhandled
 * exception also stops it. The start and stop handlers and both timer callbacks serialize on one
 * lock object, and _loaded records that startup finished.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;
using CalmeLio.HardwareInterface.Digifort.HardwareInterface;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace DigifortDriverWindowsService
{
    /// <summary>
    /// service class
    /// </summary>
    public partial class WindowsService : ServiceBase
    {
        // Lock to ensure only one thread can run at a time...
        private object _lockObject = new object();

        /// <summary>
        /// Created in StartProcess and disposed in OnStop; its TraceLevelUpdatedEvent drives
        /// TraceSwitchEventHandler.
        /// </summary>
        private ErrorLogger _traceLogger = null;

        /// <summary>
        /// Set to true only after ServerComponent.Connect returns without throwing; once true,
        /// ConnectToServer stops attempting new connections.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Calls ConnectToServer every 1000 ms, starting at once; ConnectToServer disposes it after
        /// the first successful connection.
        /// </summary>
        private Timer _commTimer = null;

        /// <summary>
        /// Calls CheckServer every 20000 ms, starting at once, until OnStop disposes it.
        /// </summary>
        private Timer _checkServiceTimer = null;

        /// <summary>
        /// Assigned in StartProcess; OnStop calls Shutdown on it and clears it.
        /// </summary>
        private ServerComponent _driverInstance = null;

        /// <summary>
        /// Constructor of Service class
        /// </summary>
        public WindowsService()
        {
            // Sets ServiceName to "DigifortDriverService", the same name the installer registers.
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                lock (_lockObject)
                {
                    // A key named exactly "LaunchDebugger" with the value "1" attaches a debugger
                    // before anything else runs; the loop ends at the first key with that name,
                    // whatever its value.
                    NameValueCollection appSettings = ConfigurationManager.AppSettings;

                    if (appSettings != null && appSettings.Count > 0)
                    {
                        foreach (string key in appSettings.AllKeys)
                        {
                            if (key.Equals("LaunchDebugger"))
                            {
                                if (appSettings[key].Equals("1"))
                                {
                                    Debugger.Launch();
                                }

                                break;
                            }
                        }
                    }

                    // If the framework service is missing from the list, this stays false and the
                    // service stops.
                    bool frameworkRunning = false;
                    ServiceController[] scService = ServiceController.GetServices();
                    foreach (ServiceController scTemp in scService)
                    {
                        if (scTemp.ServiceName == "CrossFireServerComponentFramework")
                        {
                            if (scTemp.Status == ServiceControllerStatus.Running)
                            {
                                frameworkRunning = true;
                            }
                            break;
                        }
                    }

                    if (frameworkRunning == true)
                    {
                        // Both timers call back on thread-pool threads, which wait on _lockObject
                        // until OnStart releases it, so the first connect attempt starts only
                        // after OnStart finishes.
                        _commTimer = new Timer(ConnectToServer, null, 0, 1000);

                        _checkServiceTimer = new Timer(CheckServer, null, 0, 20000);
                    }
                    else
                    {
                        // Without a running framework service, no timers are created and the
                        // service stops.
                        this.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so the service may stay running with part of the setup
                // done.
                Trace.WriteLine("DigifortDriverWindowsService.OnStart got exception as " + ex.Message);
            }
        }

        protected override void OnStop()
        {
            try
            {
                lock (_lockObject)
                {
                    // Teardown runs in this order: logger, check timer, driver shutdown, then the
                    // shared connection singleton last.
                    if (_traceLogger != null)
                    {
                        _traceLogger.Dispose();
                    }

                    if (_checkServiceTimer != null)
                    {
                        _checkServiceTimer.Dispose();
                        _checkServiceTimer = null;
                    }

                    if (_driverInstance != null)
                    {
                        _driverInstance.Shutdown();
                        _driverInstance = null;
                    }

                    // The connection singleton is disposed even if no connection was ever made.
                    ClientServerConnection.Instance.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DigifortDriverWindowsService.OnStop got exception as " + ex.Message);
            }
        }

        /// <summary>
        /// This is always called from ConnectToServer with _lockObject already held; re-entering
        /// the lock on the same thread does not block. If anything here throws, _loaded stays
        /// false and the service stops, since the connect timer is already disposed.
        /// </summary>
        private void StartProcess()
        {
            try
            {
                lock (_lockObject)
                {
                    _traceLogger = new ErrorLogger(true);
                    _traceLogger.TraceLevelUpdatedEvent += TraceSwitchEventHandler;
                    // This handler is attached to the process-wide event, so any unhandled
                    // exception in the process stops the service.
                    AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;

                    _driverInstance = new ServerComponent();

                    // If Connect throws, the catch below stops the service and _loaded stays
                    // false.
                    _driverInstance.Connect();

                    _loaded = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DigifortDriverWindowsService.StartProcess got exception as " + ex.Message);
                Stop();
            }
        }

        /// <summary>
        /// Runs when ErrorLogger reports a new trace level. It sets Level on every static
        /// TraceSwitch field declared directly on the driver's runtime type, public or not, whose
        /// DisplayName matches switchName. For example, level 4 becomes TraceLevel.Verbose.
        /// </summary>
        private void TraceSwitchEventHandler(string assemblyName, string switchName, int level)
        {
            try
            {
                // Call the method just for the right assembly
                if (_driverInstance != null
                        && _driverInstance.GetType().Assembly.FullName == assemblyName)
                {
                    Type type = _driverInstance.GetType();

                    // DeclaredOnly skips fields inherited from base classes of the driver type.
                    foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.DeclaredOnly
                                                                   | BindingFlags.Static
                                                                   | BindingFlags.Public
                                                                   | BindingFlags.NonPublic
                                                                   | BindingFlags.GetField))
                    {
                        // The field's declared type must be exactly TraceSwitch; fields typed as a
                        // subclass are skipped.
                        if (fieldInfo.FieldType == typeof(TraceSwitch))
                        {
                            // Get the trace switch object instance using reflection
                            // The target is null because the fields are static.
                            TraceSwitch traceSwitch = (TraceSwitch)type.InvokeMember(fieldInfo.Name,
                                                                                     BindingFlags.Static
                                                                                     | BindingFlags.Public
                                                                                     | BindingFlags.NonPublic
                                                                                     | BindingFlags.GetField,
                                                                                     null,
                                                                                     null,
                                                                                     null);

                            if (traceSwitch != null
                                && traceSwitch.DisplayName == switchName)
                            {
                                // Update the switch level...
                                traceSwitch.Level = (TraceLevel)level;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DigifortDriverWindowsService.TraceSwitchEventHandler got exception as " + ex.Message);
            }
        }

        /// <summary>
        /// Connect To Server
        /// </summary>
        /// <param name="state"></param>
        private void ConnectToServer(Object state)
        {
            try
            {
                lock (_lockObject)
                {
                    // The && short-circuits, so once _loaded is true no further connection attempt
                    // is made. Each tick before that retries ConnectToServer until it returns
                    // true.
                    if (!_loaded && ClientServerConnection.Instance.ConnectToServer())
                    {
                        ClientServerConnection.Instance.HeartBeat = true;
                        // The subscription is to a static event, so the handler stays attached to
                        // the class rather than to the instance.
                        ClientServerConnection.LostServerCommunication += ClientServerConnection_LostServerCommunication;
                        // Disposing the timer from inside its own callback stops further ticks
                        // before the driver starts.
                        _commTimer.Dispose();
                        StartProcess();                        
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DigifortDriverWindowsService.ConnectToServer got exception as " + ex.Message);
            }
        }
        /// <summary>
        /// Check if Framework service is running, otherwise stop the driver
        /// </summary>
        /// <param name="state"></param>
        private void CheckServer(Object state)
        {
            try
            {
                lock (_lockObject)
                {
                    // The check differs from OnStart: if the framework service is not found at
                    // all, this stays false and the service keeps running.
                    bool frameworkStopped = false;
                    ServiceController[] scService = ServiceController.GetServices();
                    foreach (ServiceController scTemp in scService)
                    {
                        if (scTemp.ServiceName == "CrossFireServerComponentFramework")
                        {
                            if (scTemp.Status != ServiceControllerStatus.Running)
                            {
                                frameworkStopped = true;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    //if there is no Framework Service Running then stop the Driver too
                    if (frameworkStopped == true)
                    {
                        this.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DigifortDriverWindowsService.CheckServer got exception as " + ex.Message);
            }
        }
        /// <summary>
        /// If disconnected from Framework service, stop the service, which stops the driver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientServerConnection_LostServerCommunication(object sender, EventArgs e)
        {
            // Runs on the connection's own notification, outside _lockObject.
            Stop();
        }

        /// <summary>
        /// Records every unhandled exception in the process in the Windows Application event log,
        /// then stops the service.
        /// </summary>
        public void UnhandledExceptionEventHandler(Object sender, UnhandledExceptionEventArgs e)
        {
            string driverSrc = "CalmeLio.HardwareInterface.Digifort.HardwareInterface";
            // The message starts with the AppDomain's ".appId" value, if one is set.
            StringBuilder info = new StringBuilder("\r\n\r\nUnhandledException logged by UnhandledExceptionModule.dll:\r\n\r\nappId=");
            String appId = (String)AppDomain.CurrentDomain.GetData(".appId");
            if (appId != null) info.Append(appId);  //can be null for console apps, etc.
            Exception exc = (Exception)e.ExceptionObject;

            // Walks the InnerException chain from the outermost exception inward, appending the
            // type, message and stack trace of each.
            for (; exc != null; exc = exc.InnerException)
                info.AppendFormat("\r\n\r\ntype={0}\r\n\r\nmessage={1}\r\n\r\nstack=\r\n{2}\r\n\r\n", exc.GetType().FullName, exc.Message, exc.StackTrace);
            EventLog eventLog = new EventLog("Application") { Source = driverSrc };

            // The event source, named after the driver assembly, is created on first use; this
            // requires the rights of the LocalSystem account the installer configures.
            if (!EventLog.SourceExists(driverSrc))
                EventLog.CreateEventSource(driverSrc, "Application");

            eventLog.WriteEntry(info.ToString(), EventLogEntryType.Error);
            Stop();
        }
    }
}

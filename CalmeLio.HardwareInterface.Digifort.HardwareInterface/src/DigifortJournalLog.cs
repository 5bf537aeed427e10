/*
 * Posts journal entries to the CrossFire client interface engine for Digifort manual actions,
 * camera state changes, and network-video activity of cameras and servers. Under the lock, each
 * Journal method creates the log if it is null or resets it otherwise. It then fills the message
 * type, times, primary object, object-type tag and message code, and sends the log through a
 * Notify service request. The static constructor assigns the lock before calling Initialize, so
 * the lock exists before any method can use it. Each Journal method catches its own exceptions and
 * only traces them, so a failed entry is lost without the caller seeing an error.
 */
using CalmeLio.Object.Digifort.Objects;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.DataServiceLayer;
using SoftwareHouse.CrossFire.Common.Objects;
using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
using SoftwareHouse.CrossFire.Common.Shared;
using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
using SoftwareHouse.CrossFire.Common.VideoObjects;
using SoftwareHouse.CrossFire.Server.VideoServerComponent;
using System;
using System.Diagnostics;
using System.Globalization;
using CalmeLio.HardwareInterface.Digifort.HardwareInterface.Journal;

namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface
{
    /// <summary>
    /// Static holder of one shared journal log object that every Journal method resets, fills and
    /// posts; every Journal method serializes on _lock.
    /// </summary>
    internal static class DigifortJournalLog
    {
        /// <summary>
        /// Runs once, before the first use of any member; if Initialize fails, _journalLog stays
        /// null and each Journal method creates the log lazily through
        /// ClientServerConnection.Instance instead.
        /// </summary>
        static DigifortJournalLog()
        {
            _lock = new object();
            _serverMap = null;
            Initialize();
        }

        // shut down flag to cease journal event logging
        private static Boolean _shutDownFlag;
        // local reference to the journal log object
        private static IJournalLog _journalLog;
        // object lock properties for journal log operations
        static readonly object _lock;

        // local reference to the server list
        private static IDataServiceCollection _serverMap;

        /// <summary>
        /// Creates the shared log through DigifortCommunicationManager's data service connection
        /// and clears the shut-down flag; it does not take _lock, and an exception is only traced,
        /// leaving _journalLog as it was, null on the first run.
        /// </summary>
        public static void Initialize()
        {
            try
            {

                _shutDownFlag = false;
                // The as cast gives null rather than throwing if the created object is not an
                // IJournalLog; the Journal methods then create another one on their next call.
                _journalLog = DigifortCommunicationManager.DataServiceConnection.CreateObject(typeof(JournalLog)) as IJournalLog;

            }
            catch (Exception e) 
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.CurrentCulture,
                    "Exception: JournalLogManager.Static.Initialize(). Exception Details: {0}", e.Message));
            }
        }

        /// <summary>
        /// Journal Manual Actions events
        /// </summary>
        /// <param name="action"></param>
        /// <param name="state"></param>
        /// <param name="code"></param>
        /// <param name="targetKey"></param>
        /// <param name="targetName"></param>
        public static void JournalManualAction(
                                                    ManualAction action,
                                                    ManualActionStatus state,
                                                    JournalLogActionCode code,
                                                    ObjectKey targetKey,
                                                    string targetName)
        {
            try
            {
                lock (_lock)
                {
                    // Read only in the branch that tags the target's type, where it adds the start
                    // time; it starts true only for a scheduled state.
                    bool includeTimeInformation = state == ManualActionStatus.scheduled;

                    // The logged code depends on the state: started or objectStateChanged becomes
                    // SoftwareHouseObjectStateAddEvent, and securityActionDismissed becomes
                    // SoftwareHouseManualActionSecurityActionDismissed, each keeping the caller's
                    // code as text in the details item; any other state logs the caller's code
                    // unchanged. For example, state started with code
                    // SoftwareHouseManualActionStop logs ObjectStateAddEvent, so the start and end
                    // times below are not added.
                    JournalLogActionCode actionCode;
                    string detailsMessage = string.Empty;

                    // ObjectStateChanged if starts, but not stops, the action
                    if (state == ManualActionStatus.started ||
                        state == ManualActionStatus.objectStateChanged)
                    {

                        // Started and object-state-changed actions are recorded as an object-state
                        // add event, with the caller's code kept as text in the details message.
                        actionCode = JournalLogActionCode.SoftwareHouseObjectStateAddEvent;
                        // To store the StartEvent action code in detail message tag
                        detailsMessage = code.ToString();
                        includeTimeInformation = false;
                    }
                    else if (state == ManualActionStatus.securityActionDismissed)
                    {

                        actionCode = JournalLogActionCode.SoftwareHouseManualActionSecurityActionDismissed;
                        detailsMessage = code.ToString();
                    }
                    else
                    {
                        actionCode = code;
                    }

                    // ensure a valid journal log object
                    if (_journalLog == null)
                        _journalLog = ClientServerConnection.Instance.CreateObject(typeof(JournalLog)) as IJournalLog;
                    else
                        _journalLog.ResetMessage();

                    // The message is typed as a manual action and filed under the partition of the
                    // primary object, which is the action itself.
                    _journalLog.MessageType = JournalLogMessageTypes.ManualAction.ToString();
                    _journalLog.MessageTypeId = (int)JournalLogMessageTypes.ManualAction;
                    _journalLog.PartitionIDRule = JournalPartitionRule.UsePrimaryObjectPartitionId;

                    // All four times come from the clock at the moment of the call, since no event
                    // time is passed in, unlike the state-change methods below.
                    _journalLog.MessageUTC = DateTime.UtcNow;
                    _journalLog.MessageDateTime = DateTime.Now;
                    _journalLog.ServerUTC = DateTime.UtcNow;
                    _journalLog.ServerDateTime = DateTime.Now;

                    // The action is the primary object, and the target, given by key and name, is
                    // the secondary object.
                    _journalLog.PrimaryObjectKey = action.ObjectKey;
                    _journalLog.PrimaryObjectName = action.Name;

                    _journalLog.SecondaryObjectKey = targetKey;
                    _journalLog.SecondaryObjectName = targetName;

                    // Both times are kept only for a stop, which needs actionCode itself to be
                    // SoftwareHouseManualActionStop; that happens only for states other than
                    // started, objectStateChanged and securityActionDismissed.
                    if (actionCode == JournalLogActionCode.SoftwareHouseManualActionStop)
                    {
                        _journalLog.AddMessageItem(
                            JournalXmlTagManualAction.StartTime.ToString(),
                            action.StartTime);

                        _journalLog.AddMessageItem(
                            JournalXmlTagManualAction.EndTime.ToString(),
                            action.EndTime);
                    }

                    // The two remapped codes tag the action's own class as the target type and
                    // carry the caller's code text as details; every other code tags the target's
                    // class instead.
                    if (actionCode == JournalLogActionCode.SoftwareHouseObjectStateAddEvent || actionCode == JournalLogActionCode.SoftwareHouseManualActionSecurityActionDismissed)
                    {
                        _journalLog.AddObjectType(
                            JournalXmlTagManualAction.TargetObjectType.ToString(),
                            action.ObjectKey.ClassType);

                        _journalLog.AddMessageItem(
                            JournalXmlTagManualAction.DetailsMessage.ToString(),
                            detailsMessage);
                    }
                    else
                    {
                        // In this branch targetKey must be non-null; a null key throws here, the
                        // catch only traces it, and no entry is posted.
                        _journalLog.AddObjectType(
                            JournalXmlTagManualAction.TargetObjectType.ToString(),
                            targetKey.ClassType);

                        if (includeTimeInformation)
                        {
                            _journalLog.AddMessageItem(
                                JournalXmlTagManualAction.StartTime.ToString(),
                                action.StartTime);
                        }
                    }

                    // The operator name is added for every state.
                    _journalLog.AddMessageItem(
                        JournalXmlTagManualAction.OperatorName.ToString(),
                        action.OperatorName);

                    if (state == ManualActionStatus.workInProgress || state == ManualActionStatus.securityActionDismissed)
                    {
                        _journalLog.AddMessageItem(
                            JournalXmlTagManualAction.State.ToString(),
                            ManualActionStatus.securityActionDismissed);
                    }
                    else
                    {
                        _journalLog.AddMessageItem(
                            JournalXmlTagManualAction.State.ToString(),
                            state);
                    }

                    int codeValue;
                    // For a scheduled action, the code number differs from the code text: the text
                    // still names actionCode, while the number is that of
                    // SoftwareHouseManualActionScheduled.
                    if (state == ManualActionStatus.scheduled)
                        codeValue = (int)JournalLogActionCode.SoftwareHouseManualActionScheduled;
                    else
                        codeValue = (int)actionCode;

                    _journalLog.SetMessageCode(
                        JournalXmlTagManualAction.MessageCode.ToString(),
                        actionCode.ToString(),
                        codeValue);

                    // Each post gets a fresh Guid in its event args.
                    var args = new ObjectCreatedEventArgs(typeof(DigifortJournalLog), Guid.NewGuid(), "");
                    // Sent while _lock is still held, so no other Journal method can reset or
                    // refill the shared log object during the request.
                    ClientServerConnection.Instance.ServiceRequest(
                                                                    typeof(IClientInterfaceEngine).FullName,
                                                                    "Notify",
                                                                    new object[] { _journalLog, args, true });
                }
            }
            catch (Exception e)
            {
                // Failures are written to the trace unconditionally, with no trace-switch check.
                Trace.WriteLine(string.Format(
                    CultureInfo.CurrentCulture,
                    "Journal.JournalManualAction got exception happened as {0} ", e.Message));
            }
        }

        /// <summary>
        /// Journals a Digifort camera state transition at the caller's time, with the message code
        /// chosen by journalLogStateCode and persistence chosen by journalLogOption.
        /// </summary>
        public static void JournalObjectStateChangedCamera(
                                                    DigifortCamera camera,
                                                    DigifortCameraLog journalLogStateCode,
                                                    DateTime dateTime,
                                                    JournalLogProcessControlEnum journalLogOption)
        {
            string message;

            try
            {
                lock (_lock)
                {
                    // ensure a valid journal log object
                    if (_journalLog == null)
                        _journalLog = ClientServerConnection.Instance.CreateObject(typeof(JournalLog)) as IJournalLog;
                    else
                        _journalLog.ResetMessage();

                    _journalLog.MessageType = JournalLogMessageTypes.ObjectStateChanged.ToString();
                    _journalLog.MessageTypeId = (int)JournalLogMessageTypes.ObjectStateChanged;

                    // Set the Message time in local and UTC time
                    _journalLog.MessageUTC = dateTime.ToUniversalTime();
                    // A Kind of Utc or Local converts as expected; a value of Kind Unspecified is
                    // read as local by ToUniversalTime above and as UTC by ToLocalTime here.
                    _journalLog.MessageDateTime = dateTime.ToLocalTime();
                    // Server times always come from the clock, separate from the event time.
                    _journalLog.ServerUTC = DateTime.UtcNow;
                    _journalLog.ServerDateTime = DateTime.Now;

                    // Only this method assigns PersistOption; the other Journal methods do not set
                    // it.
                    _journalLog.PersistOption = journalLogOption;
                    _journalLog.PrimaryObjectKey = camera.ObjectKey;
                    _journalLog.PrimaryObjectName = camera.Name;

                    _journalLog.AddMessageItem(
                        JournalXmlTagObjectChangedState.MethodCode.ToString(),
                        JournalLogStateChangeMethodCode.StateTransition.ToString());

                    // The object-type tag uses the camera's runtime type.
                    _journalLog.AddObjectType(
                        JournalXmlTagObjectChangedState.ObjectType.ToString(),
                        camera.GetType());

                    // The enum member's name becomes the code text and its integer value the code
                    // number.
                    _journalLog.SetMessageCode(
                        JournalXmlTagObjectChangedState.MessageCode.ToString(),
                         journalLogStateCode.ToString(),
                        (int)journalLogStateCode);

                    var args = new ObjectCreatedEventArgs(typeof(DigifortJournalLog), Guid.NewGuid(), "");
                    ClientServerConnection.Instance.ServiceRequest(
                                                                    typeof(IClientInterfaceEngine).FullName,
                                                                    "Notify",
                                                                    new object[] { _journalLog, args, true });
                }
            }
            catch (Exception e)
            {
                message =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Journal.JournalObjectStateChanged of VertX Input got exception happened as {0} ", e.Message);

                // Unlike the other methods, this trace is written only when ServerComponent's
                // Digifort switch exists and is at error level or above.
                if (ServerComponent.DigifortTraceSwitch != null && ServerComponent.DigifortTraceSwitch.TraceError)
                {
                    Trace.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Journals network video activity of a camera at the time of the event.
        /// </summary>
        public static void JournalCameraObjectStateChanged(VideoCamera primaryObject,
           SoftwareHouse.CrossFire.Common.Shared.JournalLogNetVideoActivityCode code, DateTime time)
        {
            string message;

            try
            {
                lock (_lock)
                {
                    // ensure a valid journal log object
                    if (_journalLog == null)
                        _journalLog = ClientServerConnection.Instance.CreateObject(typeof(JournalLog)) as IJournalLog;
                    else
                        _journalLog.ResetMessage();

                    // Typed as network video activity; only the message times come from the
                    // caller's time, and ServerUTC and ServerDateTime are not assigned here or in
                    // the server variant.
                    _journalLog.MessageType = JournalLogMessageTypes.NetVideoActivity.ToString();
                    _journalLog.MessageTypeId = (int)JournalLogMessageTypes.NetVideoActivity;

                    _journalLog.MessageUTC = time.ToUniversalTime();
                    _journalLog.MessageDateTime = time.ToLocalTime();

                    // The camera object itself is assigned, rather than only its key as in the
                    // camera-state method, and its Name fills the primary object name; a null
                    // camera throws here and is only traced.
                    _journalLog.PrimaryObject = primaryObject;
                    _journalLog.PrimaryObjectName = primaryObject.Name;

                    _journalLog.AddObjectType(
                        JournalXmlTagNetVideoActivity.ObjectType.ToString(),
                        primaryObject.GetType());

                    // The activity code's name and integer value become the message code text and
                    // number.
                    _journalLog.SetMessageCode(
                        JournalXmlTagNetVideoActivity.MessageCode.ToString(),
                        code.ToString(),
                        (int)code);

                    var args = new ObjectCreatedEventArgs(typeof(DigifortJournalLog), Guid.NewGuid(), "");
                    // As in JournalManualAction, _lock stays held across the Notify request.
                    ClientServerConnection.Instance.ServiceRequest(
                                                                    typeof(IClientInterfaceEngine).FullName,
                                                                    "Notify",
                                                                    new object[] { _journalLog, args, true });
                }
            }
            catch (Exception e)
            {
                message =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Journal.JournalObjectStateChanged got exception happened as {0} ", e.Message);
                Trace.WriteLine(message);
            }
        }

        /// <summary>
        /// Same as the camera variant, for a video server.
        /// </summary>
        public static void JournalServerObjectStateChanged(VideoServer primaryObject,
           SoftwareHouse.CrossFire.Common.Shared.JournalLogNetVideoActivityCode code, DateTime time)
        {
            string message;

            try
            {
                lock (_lock)
                {
                    // ensure a valid journal log object
                    if (_journalLog == null)
                        _journalLog = ClientServerConnection.Instance.CreateObject(typeof(JournalLog)) as IJournalLog;
                    else
                        _journalLog.ResetMessage();

                    // Same flow as the camera variant, with the video server as the primary object
                    // and the type tag taken from its runtime type.
                    _journalLog.MessageType = JournalLogMessageTypes.NetVideoActivity.ToString();
                    _journalLog.MessageTypeId = (int)JournalLogMessageTypes.NetVideoActivity;

                    _journalLog.MessageUTC = time.ToUniversalTime();
                    _journalLog.MessageDateTime = time.ToLocalTime();

                    _journalLog.PrimaryObject = primaryObject;
                    _journalLog.PrimaryObjectName = primaryObject.Name;

                    _journalLog.AddObjectType(
                        JournalXmlTagNetVideoActivity.ObjectType.ToString(),
                        primaryObject.GetType());

                    _journalLog.SetMessageCode(
                        JournalXmlTagNetVideoActivity.MessageCode.ToString(),
                        code.ToString(),
                        (int)code);

                    var args = new ObjectCreatedEventArgs(typeof(DigifortJournalLog), Guid.NewGuid(), "");
                    ClientServerConnection.Instance.ServiceRequest(
                                                                    typeof(IClientInterfaceEngine).FullName,
                                                                    "Notify",
                                                                    new object[] { _journalLog, args, true });
                }
            }
            catch (Exception e)
            {
                // The text matches the camera variant's, so the trace alone does not show which of
                // the two methods failed.
                message =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "Journal.JournalObjectStateChanged got exception happened as {0} ", e.Message);
                Trace.WriteLine(message);
            }
        }
    }
}

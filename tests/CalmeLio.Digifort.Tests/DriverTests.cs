/*
 * Checks how the driver's server component mirrors the host store: which saved servers and cameras
 * Connect loads, how later creates, changes and deletes reach its lookups, which camera flags it
 * clears, and which state changes are journaled. Changes go through HostTest.Set and the lookups
 * are read right after with no wait. The last tests call the internal journal class through
 * reflection.
 */
namespace CalmeLio.Digifort.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication;
    using CalmeLio.Object.Digifort.Objects;
    using SoftwareHouse.CrossFire.Common.ObjectDefinitions;
    using SoftwareHouse.CrossFire.Common.Objects;
    using Xunit;

    public class DriverTests : HostTest
    {
        /// <summary>
        /// A subclass of the server type; a server saved as this type is not loaded by Connect.
        /// </summary>
        public class DerivedServer : DigifortServer
        {
        }

        [Fact]
        public void ConnectLoadsNonTemplateObjectsAndShutdownStopsThem()
        {
            DigifortServer server = NewServer(FreePort());
            DigifortServer template = Save(new DigifortServer { Name = "T", Template = true, Enabled = true });
            DerivedServer derived = Save(new DerivedServer { Name = "D", Enabled = true });
            DigifortCamera camera = NewCamera(server, "Lobby");
            DigifortCamera templateCamera = Save(new DigifortCamera { Name = "TC", ServerID = server.ObjectID, Template = true });

            Connect();

            Assert.NotNull(DigifortServerObject.FindObject(server.ObjectID));
            Assert.Null(DigifortServerObject.FindObject(template.ObjectID));
            Assert.Null(DigifortServerObject.FindObject(derived.ObjectID));
            Assert.NotNull(DigifortCameraObject.FindObject(camera.ObjectID));
            Assert.Null(DigifortCameraObject.FindObject(templateCamera.ObjectID));
            // Each enabled, loaded server also gets an entry in CommunicationManager.
            Assert.NotNull(CommunicationManager.FindObject(server.ObjectID));

            Driver.Shutdown();
            // Cleared so HostTest.Dispose does not shut the driver down a second time.
            Driver = null;

            Assert.Null(CommunicationManager.FindObject(server.ObjectID));
            Assert.Empty(DigifortServerObject.FindAllObjects());
            // A server saved after shutdown is not picked up.
            Assert.Null(DigifortServerObject.FindObject(NewServer(FreePort()).ObjectID));
        }

        [Fact]
        public void ServerObjectsFollowCreateChangeAndDelete()
        {
            Connect();
            DigifortServer server = NewServer(FreePort());
            Assert.NotNull(CommunicationManager.FindObject(server.ObjectID));

            // Disabling a server removes its communication entry, and enabling it adds one back.
            Set(server, "Enabled", false);
            Assert.Null(CommunicationManager.FindObject(server.ObjectID));
            Set(server, "Enabled", true);
            Assert.NotNull(CommunicationManager.FindObject(server.ObjectID));

            // Each of these properties makes the driver replace the communication entry with a new
            // object.
            foreach (var change in new[] { Tuple.Create("IPAddress", "127.0.0.2"), Tuple.Create("UserID", "other"), Tuple.Create("DecodedPassword", "new") })
            {
                object before = CommunicationManager.FindObject(server.ObjectID);
                Set(server, change.Item1, change.Item2);
                Assert.NotNull(CommunicationManager.FindObject(server.ObjectID));
                Assert.NotSame(before, CommunicationManager.FindObject(server.ObjectID));
            }
            // The device URL is rebuilt from the new address.
            Assert.StartsWith("http://127.0.0.2:", DigifortServerObject.FindObject(server.ObjectID).DeviceURL);

            Host.DeleteObject(server.ObjectKey);
            Assert.Null(CommunicationManager.FindObject(server.ObjectID));
            Assert.Null(DigifortServerObject.FindObject(server.ObjectID));
        }

        [Fact]
        public void ServerBackOnlineClearsItsCamerasStates()
        {
            Connect();
            DigifortServer server = NewServer(FreePort());
            DigifortCamera camera = NewCamera(server, "Lobby");
            Set(server, "Online", false);
            // All three flags are set in one update while the server is offline; coming back
            // online clears every one.
            Host.UpdateObject(camera.ObjectKey, new[] { "Alarmin", "Motion", "Videoloss" }, new object[] { true, true, true });

            Set(server, "Online", true);

            DigifortCamera stored = Stored(camera);
            Assert.False(stored.Alarmin || stored.Motion || stored.Videoloss);
        }

        [Fact]
        public void CameraObjectsFollowCreateChangeAndDelete()
        {
            Connect();
            DigifortServer server = NewServer(FreePort());
            // Flags set on a new camera do not last: the driver clears Videoloss and Alarmin once
            // it is saved.
            DigifortCamera camera = Save(new DigifortCamera { Name = "Lobby", ServerID = server.ObjectID, Enabled = true, Videoloss = true, Alarmin = true });
            Assert.False(Stored(camera).Videoloss || Stored(camera).Alarmin);

            Set(camera, "Name", "Hall");
            Assert.NotNull(DigifortCameraObject.FindObjectByCameraNameAndServer(server.ObjectID, "Hall"));
            Assert.Null(DigifortCameraObject.FindObjectByCameraNameAndServer(server.ObjectID, "Lobby"));

            Set(camera, "Motion", true);
            // Disabling a camera clears its Motion flag.
            Set(camera, "Enabled", false);
            Assert.False(Stored(camera).Motion);

            Host.DeleteObject(camera.ObjectKey);
            Assert.Null(DigifortCameraObject.FindObject(camera.ObjectID));
        }

        [Fact]
        public void JournalHasVideoLossAlwaysAndAlarmsOnlyWithAnActiveScheduledAction()
        {
            Connect();
            DigifortServer server = NewServer(FreePort());
            DigifortCamera plain = NewCamera(server, "Plain");
            DigifortCamera alarmed = NewCamera(server, "Alarmed");
            DigifortCamera moving = NewCamera(server, "Moving");
            ScheduleItem active = Save(new ScheduleItem { Active = true });
            ScheduleItem inactive = Save(new ScheduleItem { Active = false });
            // Action items are owned by the camera, and their values are VideoCameraAlarm numbers,
            // 4 for AlarmIn and 2 for Motion: Alarmed has AlarmIn on the active schedule and
            // Motion only on the inactive one, Moving has Motion on the active one.
            Save(new ActionItem { PropertyName = "VideoCameraAlarm", PropertyValue = "4", ScheduleID = active.ObjectID }, alarmed);
            Save(new ActionItem { PropertyName = "VideoCameraAlarm", PropertyValue = "2", ScheduleID = inactive.ObjectID }, alarmed);
            Save(new ActionItem { PropertyName = "VideoCameraAlarm", PropertyValue = "2", ScheduleID = active.ObjectID }, moving);
            int before = Host.JournalEntries.Count;

            Set(plain, "Videoloss", true);
            Set(plain, "Videoloss", false);
            Set(plain, "Alarmin", true);
            Set(plain, "Motion", true);
            Set(alarmed, "Alarmin", true);
            Set(alarmed, "Alarmin", false);
            Set(alarmed, "Motion", true);
            Set(moving, "Motion", true);
            Set(moving, "Alarmin", true);

            // Video loss is journaled for Plain with no action item, while Plain's alarm input and
            // motion, Alarmed's motion and Moving's alarm input give no entry, lacking a matching
            // action on an active schedule.
            Assert.Equal(
                new[] { "CameraVideoLossBegin Plain", "CameraVideoLossEnd Plain", "CameraAlarmInBegin Alarmed", "CameraAlarmInEnd Alarmed", "CameraMotionBegin Moving" },
                Host.JournalEntries.Skip(before).Select(e => e.MessageCode + " " + e.PrimaryObjectName));
        }

        /// <summary>
        /// The journal class is internal, so it is found by name.
        /// </summary>
        private static readonly Type Journal = typeof(ServerComponent).Assembly.GetType("CalmeLio.HardwareInterface.Digifort.HardwareInterface.DigifortJournalLog");

        [Fact]
        public void JournalMakesANewEntryObjectWhenItHasNone()
        {
            Connect();
            DigifortCamera camera = NewCamera(NewServer(FreePort()), "Lobby");
            // Clears the journal class's static entry object, which the next journal call must
            // make anew.
            Journal.GetField("_journalLog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            int before = Host.JournalEntries.Count;

            Set(camera, "Videoloss", true);

            Assert.Equal("CameraVideoLossBegin", Host.JournalEntries.Skip(before).Single().MessageCode);
        }

        [Fact]
        public void JournalPostsStartedManualActionsAndUtcStateTimes()
        {
            DigifortCamera camera = new DigifortCamera { Name = "Lobby" };
            DateTime local = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Local);
            int before = Host.JournalEntries.Count;

            // Called without Connect; a started manual action is posted as an object state add
            // event named after the action, even though ManualActionStop is the code passed.
            Journal.GetMethod("JournalManualAction").Invoke(null, new object[] { new ManualAction { Name = "Reset" }, ManualActionStatus.started, JournalLogActionCode.SoftwareHouseManualActionStop, camera.ObjectKey, "Lobby" });
            Journal.GetMethod("JournalObjectStateChangedCamera").Invoke(null, new object[] { camera, Enum.ToObject(Journal.Assembly.GetType("CalmeLio.HardwareInterface.Digifort.HardwareInterface.Journal.DigifortCameraLog"), 1), local, default(JournalLogProcessControlEnum) });

            JournalLog[] entries = Host.JournalEntries.Skip(before).ToArray();
            Assert.Equal("SoftwareHouseObjectStateAddEvent Reset", entries[0].MessageCode + " " + entries[0].PrimaryObjectName);
            // The local state time is kept as MessageDateTime and converted for MessageUTC, which
            // is marked Utc.
            Assert.Equal(new object[] { local.ToUniversalTime(), DateTimeKind.Utc, local }, new object[] { entries[1].MessageUTC, entries[1].MessageUTC.Kind, entries[1].MessageDateTime });
        }
    }
}

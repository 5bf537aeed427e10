/*
 * Runs the driver against a local HTTP server that logs each request path, refuses other
 * credentials and hands queued event XML to the next poll. Each test connects the driver, adds a
 * server on that port and then waits through WaitUntil for the store to change, since the polling
 * runs on other threads. Stopping and restarting the listener on the same port plays a server
 * going away and coming back.
 */
namespace CalmeLio.Digifort.Tests
{
    using System;
    using System.Linq;
    using System.Threading;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication;
    using CalmeLio.Object.Digifort.Objects;
    using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
    using Xunit;

    public class CommunicationTests : HostTest
    {
        private readonly FakeDigifortServer _fake = new FakeDigifortServer();

        public override void Dispose()
        {
            base.Dispose();
            _fake.Dispose();
        }

        /// <summary>
        /// True once the stored server shows the wanted Online flag and its matching alarm,
        /// ServerReconnected when online and ServerDisconnected when not, within WaitUntil's
        /// default 8 seconds.
        /// </summary>
        private bool IsOnline(DigifortServer server, bool online)
        {
            return WaitUntil(() => Stored(server).Online == online
                && Stored(server).VideoServerAlarm == (online ? VideoServerAlarm.ServerReconnected : VideoServerAlarm.ServerDisconnected));
        }

        [Fact]
        public void ServerFollowsTheAnswersOfItsHttpInterface()
        {
            Connect();
            // A CommFailDelay of 1 instead of the default 60 lets the loss of the server show
            // within the wait.
            DigifortServer server = NewServer(_fake.Port, 1);
            DigifortCamera camera = NewCamera(server, "Lobby");
            Assert.True(IsOnline(server, true));
            Set(camera, "Videoloss", true);

            _fake.Stop();
            Assert.True(IsOnline(server, false));
            _fake.Start();
            Assert.True(IsOnline(server, true));
            Assert.True(WaitUntil(() => !Stored(camera).Videoloss));
        }

        [Fact]
        public void WrongPasswordKeepsTheServerOffline()
        {
            Connect();
            // The local server answers 401 to any other password, so the server goes offline and
            // is still offline 300 ms later.
            DigifortServer server = NewServer(_fake.Port, 1, "wrong");

            Assert.True(IsOnline(server, false));
            Thread.Sleep(300);
            Assert.False(Stored(server).Online);
        }

        [Fact]
        public void EventsChangeTheNamedCameraOnly()
        {
            Connect();
            DigifortServer server = NewServer(_fake.Port);
            DigifortCamera lobby = NewCamera(server, "Lobby");
            DigifortCamera gate = NewCamera(server, "Gate");
            Assert.True(IsOnline(server, true));

            _fake.Events.Enqueue("<Event Camera=\"Lobby\" Type=\"VideoLoss\" State=\"Begin\" Time=\"2026-01-02T03:04:05Z\"/>");
            _fake.Events.Enqueue("<Event Camera=\"Lobby\" Type=\"AlarmInput\" State=\"Begin\" Time=\"2026-01-02T03:04:06Z\"/>");
            _fake.Events.Enqueue("<Event Camera=\"Gate\" Type=\"Motion\" State=\"Begin\" Time=\"2026-01-02T03:04:07Z\"/>");
            // No camera has this name, so the event must change none of them.
            _fake.Events.Enqueue("<Event Camera=\"Nobody\" Type=\"VideoLoss\" State=\"Begin\" Time=\"2026-01-02T03:04:08Z\"/>");
            // VideoLoss maps to Videoloss, AlarmInput to Alarmin and Motion to Motion, each set on
            // the named camera only.
            Assert.True(WaitUntil(() => Stored(lobby).Videoloss && Stored(lobby).Alarmin && Stored(gate).Motion));
            Assert.False(Stored(lobby).Motion || Stored(gate).Videoloss || Stored(gate).Alarmin);
            // The event's Time attribute becomes the camera object's VideoLossTime and the journal
            // entry's UTC time.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), DigifortCameraObject.FindObject(lobby.ObjectID).VideoLossTime);
            Assert.Contains(Host.JournalEntries, e => e.MessageCode == "CameraVideoLossBegin" && e.MessageUTC == new DateTime(2026, 1, 2, 3, 4, 5));

            _fake.Events.Enqueue("<Event Camera=\"Lobby\" Type=\"VideoLoss\" State=\"End\" Time=\"2026-01-02T03:05:00Z\"/>");
            Assert.True(WaitUntil(() => !Stored(lobby).Videoloss));
        }

        [Fact]
        public void PresetsReachTheServerUntilItIsDisabled()
        {
            Connect();
            DigifortServer server = NewServer(_fake.Port);
            DigifortCamera camera = NewCamera(server, "Front Door");
            Assert.True(IsOnline(server, true));

            // PerformAction sends preset 1, with the space in the camera name escaped as %20.
            CommunicationManager.PerformAction(Stored(server), Stored(camera));
            DigifortCameraObject.FindObject(camera.ObjectID).DoCameraPreset(3);
            Assert.Contains("/Interface/Cameras/Preset?Camera=Front%20Door&Preset=1", _fake.Requests);
            Assert.Contains("/Interface/Cameras/Preset?Camera=Front%20Door&Preset=3", _fake.Requests);

            Set(server, "Enabled", false);
            // Requests logs polls as well, so an unchanged count after 300 ms shows that disabling
            // the server stops polling and presets alike.
            int requests = _fake.Requests.Count;
            CommunicationManager.PerformAction(Stored(server), Stored(camera));
            DigifortCameraObject.FindObject(camera.ObjectID).DoCameraPreset(3);
            Thread.Sleep(300);
            Assert.Equal(requests, _fake.Requests.Count);
        }
    }
}

/*
 * Drives the Windows service's private event handlers and connect callback through reflection to
 * check its life cycle. Connecting starts one driver instance and registers the server object,
 * while losing communication or an unhandled exception stops the driver. A trace-level update must
 * reach only the driver assembly's switch, and the installer must register the service.
 * ConnectTick stands in for the connect timer firing, and Dispose runs the lost-communication
 * handler after every test so that a running driver does not carry into the next one.
 */
namespace CalmeLio.Digifort.Tests
{
    using System;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface;
    using DigifortDriverWindowsService;
    using Xunit;

    public class ServiceTests : HostTest
    {
        private readonly WindowsService _service = new WindowsService();

        /// <summary>
        /// Looks up a private instance method by name and calls it on the shared service, passing
        /// the arguments positionally.
        /// </summary>
        private void Invoke(string handler, params object[] arguments)
        {
            typeof(WindowsService).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_service, arguments);
        }

        /// <summary>What OnStart does once the framework service is found running: the connect timer.</summary>
        private void ConnectTick()
        {
            // Gives the handler a timer to work with; a Timer built from only a callback has an
            // infinite due time, so it never fires on its own.
            typeof(WindowsService).GetField("_commTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_service, new Timer(state => { }));
            // The null state is wrapped in an array because a bare null would be taken as the
            // whole argument array.
            Invoke("ConnectToServer", new object[] { null });
        }

        public override void Dispose()
        {
            // Runs after every test, including tests that never connected.
            Invoke("ClientServerConnection_LostServerCommunication", null, EventArgs.Empty);
            base.Dispose();
        }

        [Fact]
        public void ConnectTickStartsTheDriverOnce()
        {
            var server = NewServer(FreePort());

            ConnectTick();
            ServerComponent driver = Field<ServerComponent>(_service, "_driverInstance");
            // The second tick must reuse the running driver rather than replace it.
            ConnectTick();

            Assert.NotNull(driver);
            Assert.Same(driver, Field<ServerComponent>(_service, "_driverInstance"));
            Assert.NotNull(DigifortServerObject.FindObject(server.ObjectID));
        }

        [Fact]
        public void LostCommunicationStopsTheDriver()
        {
            NewServer(FreePort());
            ConnectTick();

            Invoke("ClientServerConnection_LostServerCommunication", null, EventArgs.Empty);
            // The repeated call checks that stopping an already stopped driver does not throw.
            Invoke("ClientServerConnection_LostServerCommunication", null, EventArgs.Empty);

            Assert.Null(Field<ServerComponent>(_service, "_driverInstance"));
            Assert.Empty(DigifortServerObject.FindAllObjects());
        }

        [Fact]
        public void UnhandledExceptionIsLoggedAndStopsTheService()
        {
            NewServer(FreePort());
            ConnectTick();

            // The handler is public, so it is called directly; the exception object only needs a
            // message to be logged.
            _service.UnhandledExceptionEventHandler(null, new UnhandledExceptionEventArgs(new InvalidOperationException("lost"), false));

            Assert.Null(Field<ServerComponent>(_service, "_driverInstance"));
        }

        [Fact]
        public void TraceLevelUpdateSetsOnlyTheDriversSwitch()
        {
            ConnectTick();
            ServerComponent.DigifortTraceSwitch.Level = TraceLevel.Off;

            // The assembly name is the test assembly's, which does not match the driver's, so the
            // switch must stay Off.
            Invoke("TraceSwitchEventHandler", typeof(ServiceTests).Assembly.FullName, "DigifortTraceSwitch", 4);
            Assert.Equal(TraceLevel.Off, ServerComponent.DigifortTraceSwitch.Level);
            // Level 4 is TraceLevel.Verbose.
            Invoke("TraceSwitchEventHandler", typeof(ServerComponent).Assembly.FullName, "DigifortTraceSwitch", 4);
            Assert.Equal(TraceLevel.Verbose, ServerComponent.DigifortTraceSwitch.Level);
            // The switch is static and shared by every test, so it is put back to Off.
            ServerComponent.DigifortTraceSwitch.Level = TraceLevel.Off;
        }

        [Fact]
        public void InstallerRegistersTheServiceAsLocalSystemWithAutomaticStart()
        {
            Installer[] installers = new WindowsServiceInstaller().Installers.Cast<Installer>().ToArray();

            Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
            ServiceInstaller service = installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            // The installed name must match the name the service reports at run time.
            Assert.Equal(_service.ServiceName, service.ServiceName);
        }
    }
}

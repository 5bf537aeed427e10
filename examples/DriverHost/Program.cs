// Does the Windows service's part for the driver library, against the in-memory host stand-in.
// Usage: DriverHost.exe <port> <user> <password> <camera>[:<alarm value>,...] ...
// The host holds a DigifortServer at 127.0.0.1:<port> and the cameras named; a camera's alarm
// values (4 alarm input, 2 motion) each get a VideoCameraAlarm action item with an active schedule.
// Commands, as the host's users would make changes:
//   set server|<camera> <Property> <value>   add <camera>   delete server|<camera>
//   preset <camera> <number>                 action <camera>                          quit
namespace DriverHost
{
    using System;
    using System.Linq;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication;
    using CalmeLio.Object.Digifort.Objects;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;
    using SoftwareHouse.CrossFire.Common.Objects;

    public static class Program
    {
        private static readonly ClientServerConnection Host = ClientServerConnection.Instance;
        private static DigifortServer server;

        public static void Main(string[] args)
        {
            server = new DigifortServer { Name = "Digifort", IPAddress = "127.0.0.1", RemotePort = int.Parse(args[0]), LivePort = 8600, UserID = args[1], DecodedPassword = args[2], Enabled = true, PollPeriod = 500, CommFailDelay = 5 };
            Host.SaveObject(server);
            foreach (string camera in args.Skip(3))
            {
                // "Lobby:4,2" gives parts "Lobby" and "4,2", and so two alarm values, "4" and "2";
                // a bare "Gate" gives none.
                string[] parts = camera.Split(':');
                DigifortCamera created = AddCamera(parts[0]);
                foreach (string value in parts.Skip(1).SelectMany(p => p.Split(',')))
                {
                    // Each alarm value gets its own active schedule, saved first so its ObjectID
                    // exists for the action item.
                    ScheduleItem schedule = new ScheduleItem { Active = true };
                    Host.SaveObject(schedule);
                    Host.SaveObject(new ActionItem { PropertyName = "VideoCameraAlarm", PropertyValue = value, ScheduleID = schedule.ObjectID }, created);
                }
            }

            // Registered before connecting and before the driver starts, so changes and journal
            // entries from the start are printed.
            Host.RegisterTypeClientCallback(typeof(ObjectChangedEventArgs), new[] { typeof(DigifortServer).FullName, typeof(DigifortCamera).FullName }, PrintChange, NotificationReturn.Always);
            Host.RegisterTypeClientCallback(typeof(ObjectCreatedEventArgs), new[] { typeof(JournalLog).FullName }, PrintJournal, NotificationReturn.Always);
            Host.ConnectToServer();
            Host.HeartBeat = true;
            ServerComponent driver = new ServerComponent();
            // Runs after the host holds the server and cameras, since Connect loads servers, then
            // cameras, from it.
            driver.Connect();
            Console.WriteLine("Driver connected; type commands, or quit.");

            string line;
            // Ends on end of input or "quit"; each command's exception is printed so one bad
            // command does not end the session.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Run(line.Trim().Split(' '));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            driver.Shutdown();
            Console.WriteLine("Driver shut down.");
        }

        private static DigifortCamera AddCamera(string name)
        {
            DigifortCamera camera = new DigifortCamera { Name = name, ServerID = server.ObjectID, Enabled = true };
            Host.SaveObject(camera);
            return camera;
        }

        private static void Run(string[] words)
        {
            // "server" targets the server; any other second word is looked up as a camera name; a
            // single word leaves target null.
            DataServiceObject target = words.Length > 1 && words[1] == "server" ? (DataServiceObject)server : words.Length > 1 ? FindCamera(words[1]) : null;
            switch (words[0])
            {
                case "set":
                    // Words after the property are rejoined, so "set server Name Main site" sets
                    // Name to "Main site", always passed as a string.
                    Host.UpdateObject(target.ObjectKey, new[] { words[2] }, new object[] { string.Join(" ", words.Skip(3)) });
                    break;
                case "add":
                    AddCamera(words[1]);
                    break;
                case "delete":
                    Host.DeleteObject(target.ObjectKey);
                    break;
                case "preset":
                    DigifortCameraObject.FindObject(target.ObjectID).DoCameraPreset(int.Parse(words[2]));
                    break;
                case "action":
                    // The server is fetched from the host by key, so PerformAction sees its saved
                    // values rather than this local object.
                    CommunicationManager.PerformAction((DigifortServer)Host.FindObject(server.ObjectKey, false), (DigifortCamera)target);
                    break;
                default:
                    Console.WriteLine("Commands: set, add, delete, preset, action, quit");
                    break;
            }
        }

        private static DigifortCamera FindCamera(string name)
        {
            return (DigifortCamera)Host.FindObject(typeof(DigifortCamera), "Name=?", new object[] { name }, false);
        }

        private static void PrintChange(object sender, EventArgs args)
        {
            // The callback filter passes only servers and cameras, so anything not a server is
            // taken as a camera.
            string name = sender is DigifortServer ? "Server " + ((DigifortServer)sender).Name : "Camera " + ((DigifortCamera)sender).Name;
            foreach (PropertyChangedEventArgs change in ((ObjectChangedEventArgs)args).ChangedProperties)
            {
                // One line per changed property, with old and new value.
                Console.WriteLine("{0:HH:mm:ss} {1}: {2} {3} -> {4}", DateTime.Now, name, change.Property, change.OldValue, change.NewValue);
            }
        }

        private static void PrintJournal(object sender, EventArgs args)
        {
            JournalLog entry = (JournalLog)sender;
            Console.WriteLine("{0:HH:mm:ss} Journal: {1} {2}", DateTime.Now, entry.MessageCode, entry.PrimaryObjectName);
        }
    }
}

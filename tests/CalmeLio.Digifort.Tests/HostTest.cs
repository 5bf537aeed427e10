/*
 * Gives each test class the shared host store, a record of what the test saved and an optional
 * driver, and tears the driver and the saved objects down after each test. Beside it, a small HTTP
 * listener checks basic credentials, logs each request and hands queued event XML to the monitor
 * path, so a test can steer what the driver's polling sees.
 */
namespace CalmeLio.Digifort.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using CalmeLio.HardwareInterface.Digifort.HardwareInterface;
    using CalmeLio.Object.Digifort.Objects;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.DataServiceLayer;

    /// <summary>Plays the host: saves objects in the stand-in store and removes them after each test.</summary>
    public abstract class HostTest : IDisposable
    {
        protected static readonly ClientServerConnection Host = ClientServerConnection.Instance;
        private readonly List<DataServiceObject> _saved = new List<DataServiceObject>();
        protected ServerComponent Driver;

        /// <summary>
        /// Every object saved here is deleted in Dispose; owner is passed on to the host as given.
        /// </summary>
        protected T Save<T>(T obj, DataServiceObject owner = null) where T : DataServiceObject
        {
            Host.SaveObject(obj, owner);
            _saved.Add(obj);
            return obj;
        }

        protected DigifortServer NewServer(int port, int commFailDelay = 60, string password = "secret")
        {
            // The caller picks the remote port; PollPeriod is small, and the default password is
            // the one the local HTTP server accepts.
            return Save(new DigifortServer { Name = "S", IPAddress = "127.0.0.1", RemotePort = port, LivePort = 8600, UserID = "admin", DecodedPassword = password, Enabled = true, PollPeriod = 50, CommFailDelay = commFailDelay });
        }

        protected DigifortCamera NewCamera(DigifortServer server, string name)
        {
            return Save(new DigifortCamera { Name = name, ServerID = server.ObjectID, Enabled = true });
        }

        protected static T Stored<T>(T obj) where T : DataServiceObject
        {
            return (T)Host.FindObject(obj.ObjectKey, false);
        }

        protected static void Set(DataServiceObject obj, string property, object value)
        {
            Host.UpdateObject(obj.ObjectKey, new[] { property }, new[] { value });
        }

        protected void Connect()
        {
            // Driver is assigned before Connect runs, so Dispose shuts it down even if Connect
            // throws.
            Driver = new ServerComponent();
            Driver.Connect();
        }

        protected static T Field<T>(object owner, string name)
        {
            // Private fields declared on a base class of owner's runtime type are not found, and a
            // missing name ends in a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Checks every 20 ms until the condition holds or time runs out, then evaluates it once
        /// more, so the result is the state at return.
        /// </summary>
        protected static bool WaitUntil(Func<bool> condition, int milliseconds = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read and then released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public virtual void Dispose()
        {
            // The driver is shut down before the saved objects are deleted.
            if (Driver != null)
            {
                Driver.Shutdown();
            }
            foreach (DataServiceObject obj in _saved)
            {
                Host.DeleteObject(obj.ObjectKey);
            }
        }
    }

    /// <summary>Answers as a Digifort server's HTTP interface on 127.0.0.1: queued events, presets; logs each request.</summary>
    public sealed class FakeDigifortServer : IDisposable
    {
        /// <summary>
        /// Replaced by each Start; Stop closes only the latest listener.
        /// </summary>
        private HttpListener _listener;

        public FakeDigifortServer()
        {
            // The port is fixed here, so Stop then Start reopens the same port.
            Port = HostTest.FreePort();
            Start();
        }

        public int Port { get; private set; }
        public ConcurrentQueue<string> Events { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void Start()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            _listener = listener;
            // Each thread serves the listener passed to it, so it ends when that listener closes
            // and never serves a later one; as a background thread it does not keep the process
            // alive.
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve(HttpListener listener)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    Requests.Enqueue(context.Request.Url.PathAndQuery);
                    StringBuilder answer = new StringBuilder("<Events>");
                    string item;
                    // Requests are logged before this check. Wrong credentials get 401 with an
                    // empty Events body and leave the queue intact; other paths, presets among
                    // them, also get an empty body, while the monitor path empties the queue into
                    // one answer.
                    if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")))
                    {
                        context.Response.StatusCode = 401;
                    }
                    else if (context.Request.Url.AbsolutePath == "/Interface/Events/Monitor")
                    {
                        while (Events.TryDequeue(out item))
                        {
                            answer.Append(item);
                        }
                    }
                    byte[] body = Encoding.UTF8.GetBytes(answer.Append("</Events>").ToString());
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }
    }
}

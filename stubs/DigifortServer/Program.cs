// Stand-in for a Digifort video server's HTTP interface, for running the driver without one.
// Usage: DigifortServer.exe <port> <user> <password>
// Listens on 127.0.0.1:<port>, answers only requests that log on with that user and password
// (HTTP Basic), and serves:
//   /Interface/Events/Monitor  the events queued since the last request:
//                              <Events><Event Camera=".." Type=".." State=".." Time=".."/></Events>
//   /Interface/Cameras/Preset  a preset call (Camera, Preset), printed on standard output.
// Each line typed on standard input queues an event: <camera name> <VideoLoss|Motion|AlarmInput> <Begin|End>
// Ctrl+C stops it, and the driver then reports the server offline.
namespace DigifortServerStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Threading;

    public static class Program
    {
        private static readonly List<string> Events = new List<string>();

        public static void Main(string[] args)
        {
            string logon = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            new Thread(() => Serve(listener, logon)) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ');
                if (words.Length < 3)
                {
                    Console.WriteLine("Type: <camera name> <VideoLoss|Motion|AlarmInput> <Begin|End>");
                    continue;
                }
                string camera = string.Join(" ", words, 0, words.Length - 2);
                lock (Events)
                {
                    Events.Add(string.Format(CultureInfo.InvariantCulture, "<Event Camera=\"{0}\" Type=\"{1}\" State=\"{2}\" Time=\"{3:yyyy-MM-ddTHH:mm:ssZ}\"/>",
                        SecurityElement.Escape(camera), SecurityElement.Escape(words[words.Length - 2]), SecurityElement.Escape(words[words.Length - 1]), DateTime.UtcNow));
                }
            }
            // Standard input closed: keep serving until stopped (Ctrl+C).
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Serve(HttpListener listener, string logon)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                string answer;
                if (context.Request.Headers["Authorization"] != logon)
                {
                    response.StatusCode = 401;
                    answer = "<Error>Logon refused</Error>";
                }
                else if (context.Request.Url.AbsolutePath == "/Interface/Events/Monitor")
                {
                    lock (Events)
                    {
                        answer = "<Events>" + string.Concat(Events) + "</Events>";
                        Events.Clear();
                    }
                }
                else if (context.Request.Url.AbsolutePath == "/Interface/Cameras/Preset")
                {
                    Console.WriteLine("Preset " + context.Request.QueryString["Preset"] + " for camera " + context.Request.QueryString["Camera"]);
                    answer = "<Response>OK</Response>";
                }
                else
                {
                    response.StatusCode = 404;
                    answer = "<Error>Not found</Error>";
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                response.ContentType = "text/xml";
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}

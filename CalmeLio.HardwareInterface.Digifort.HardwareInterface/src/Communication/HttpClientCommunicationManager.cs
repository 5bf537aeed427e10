/*
 * Polls a Digifort server's event URL on a background thread with Basic-auth HTTP GETs, turns each
 * XML reply into camera video-loss, motion and alarm states, and reports online/offline changes
 * after a grace period. InitializeCommunication starts the worker. TerminateCommunication signals
 * _stopEvent and aborts the request in flight, which the worker publishes through _request, so a
 * blocked read ends early. CallPreset runs on the caller's thread, apart from the worker, and only
 * traces its failures.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using SoftwareHouse.CrossFire.Common.VideoObjects;

namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication
{
    /// <summary>
    /// Asks one Digifort server's event monitor for its events every PollPeriod ms on a background
    /// thread, keeps the server's online state and applies the camera events to the cameras; also
    /// sends preset calls to the server.
    /// </summary>
    public class HttpClientCommunicationManager
    {
        private readonly DigifortServerObject _digifortServerObject;
        /// <summary>
        /// Set means stop. It is shared by the worker loop and TerminateCommunication, and
        /// InitializeCommunication resets it so the manager can be started again.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _worker;
        /// <summary>
        /// Volatile so another thread sees the request currently in flight and can abort it; null
        /// between polls.
        /// </summary>
        private volatile HttpWebRequest _request;

        public HttpClientCommunicationManager(DigifortServerObject digifortServerObject)
        {
            _digifortServerObject = digifortServerObject;
        }

        public DigifortServerObject DigifortServerObject
        {
            get { return _digifortServerObject; }
        }

        public int ObjectID
        {
            get { return _digifortServerObject.ObjectID; }
        }

        public void InitializeCommunication()
        {
            // Without this reset, an earlier TerminateCommunication would end the new worker at
            // once.
            _stopEvent.Reset();
            _worker = new Thread(MonitorEvents);
            _worker.IsBackground = true;
            _worker.Name = "Digifort server " + ObjectID;
            _worker.Start();
        }

        /// <summary>
        /// Stops the worker before returning. The worker's own offline report can restart the
        /// connection and so reach this from the worker itself: then it only signals, and the
        /// worker ends when that report returns.
        /// </summary>
        public void TerminateCommunication()
        {
            _stopEvent.Set();
            // The local copy keeps the null check and Abort on the same request even if the worker
            // clears the field in between.
            HttpWebRequest request = _request;
            if (request != null)
            {
                request.Abort();
            }
            // A thread joining itself would deadlock, so the worker's own call skips the join.
            if (_worker != null && _worker != Thread.CurrentThread)
            {
                _worker.Join();
            }
        }

        /// <summary>
        /// Asks the camera's server to move the camera to a preset.
        /// </summary>
        public void CallPreset(VideoServer server, VideoCamera camera, int preset = 1)
        {
            // The camera name is escaped, so "Gate 1" is sent as Gate%201; the invariant culture
            // keeps the preset as plain digits.
            string url = "http://" + server.IPAddress + ":" + server.RemotePort + "/Interface/Cameras/" + DigifortServerObject.URLEnum.Preset
                + "?Camera=" + Uri.EscapeDataString(camera.Name) + "&Preset=" + preset.ToString(CultureInfo.InvariantCulture);
            try
            {
                // The response body is discarded. Errors such as timeouts or HTTP error statuses
                // surface as exceptions and are only traced.
                Read(CreateRequest(url, server.UserID, server.DecodedPassword));
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceError, string.Format(CultureInfo.InvariantCulture,
                    "Exception: HttpClientCommunicationManager.CallPreset(). Exception Details: {0}", ex.Message));
            }
        }

        private void MonitorEvents()
        {
            // Null means not yet known, so the first answer or first expired grace period always
            // reports a status once.
            bool? online = null;
            // The grace period counts from thread start when the server has never answered.
            DateTime lastAnswer = DateTime.UtcNow;
            do
            {
                string answer = null;
                try
                {
                    _request = CreateRequest(_digifortServerObject.DeviceURL, _digifortServerObject.DigifortServerUnit.UserID, _digifortServerObject.DigifortServerUnit.DecodedPassword);
                    answer = Read(_request);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceVerbose, string.Format(CultureInfo.InvariantCulture,
                        "HttpClientCommunicationManager: no answer from '{0}': {1}", _digifortServerObject.DeviceURL, ex.Message));
                }
                // Checked right after the request, so a request aborted by TerminateCommunication
                // is not mistaken for an outage.
                _request = null;
                if (_stopEvent.WaitOne(0))
                {
                    break;
                }

                if (answer != null)
                {
                    lastAnswer = DateTime.UtcNow;
                    // lastAnswer stays in UTC so the interval math is not shifted by local clock
                    // changes.
                    _digifortServerObject.LastKeepAliveTime = DateTime.Now;
                    // Status is reported only on transitions, with IsInitialConnection set before
                    // SetOnlineStatus.
                    if (online != true)
                    {
                        online = true;
                        _digifortServerObject.IsInitialConnection = true;
                        _digifortServerObject.SetOnlineStatus(true);
                    }
                    ApplyEvents(answer);
                }
                else if (online != false && (DateTime.UtcNow - lastAnswer).TotalSeconds >= _digifortServerObject.DigifortServerUnit.CommFailDelay)
                {
                    online = false;
                    _digifortServerObject.SetOnlineStatus(false);
                }
            }
            while (!_stopEvent.WaitOne(_digifortServerObject.DigifortServerUnit.PollPeriod));
        }

        /// <summary>
        /// Each Event element names a camera, a Type (VideoLoss, Motion or AlarmInput), a State
        /// (Begin or End) and a UTC Time; events for unknown cameras are skipped.
        /// </summary>
        private void ApplyEvents(string answer)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(answer);
                // Finds Event elements at any depth.
                foreach (XmlElement element in document.GetElementsByTagName("Event"))
                {
                    DigifortCameraObject camera = DigifortCameraObject.FindObjectByCameraNameAndServer(ObjectID, element.GetAttribute("Camera"));
                    if (camera == null)
                    {
                        continue;
                    }
                    // Any State other than exactly "Begin", including a missing one, counts as an
                    // end.
                    bool begin = element.GetAttribute("State") == "Begin";
                    // Times without a zone are taken as UTC. An unparsable time throws to the
                    // catch below, so the remaining events of that answer are skipped.
                    DateTime time = DateTime.Parse(element.GetAttribute("Time"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                    // Unknown types are ignored.
                    switch (element.GetAttribute("Type"))
                    {
                        case "VideoLoss":
                            camera.VideoLossTime = time;
                            camera.SetVideoLossStatus(begin);
                            break;
                        case "Motion":
                            camera.CameraMotionTime = time;
                            camera.SetMotionStatus(begin);
                            break;
                        case "AlarmInput":
                            camera.AlarminTime = time;
                            camera.SetAlarmStatus(begin);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ServerComponent.DigifortTraceSwitch.TraceError, string.Format(CultureInfo.InvariantCulture,
                    "Exception: HttpClientCommunicationManager.ApplyEvents(). Exception Details: {0}", ex.Message));
            }
        }

        private static HttpWebRequest CreateRequest(string url, string userID, string password)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Setting the header directly sends the credentials with the first request instead of
            // waiting for a challenge.
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userID + ":" + password));
            request.KeepAlive = false;
            // Bounds GetResponse to 5 s, so a dead server costs at most about that per poll.
            request.Timeout = 5000;
            return request;
        }

        private static string Read(HttpWebRequest request)
        {
            // GetResponse throws for error statuses, so Read returns only the body of a successful
            // response.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

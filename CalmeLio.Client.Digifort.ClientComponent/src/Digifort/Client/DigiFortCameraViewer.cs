/*
 * Shows live video of one camera inside a host page by filling itself with the live-video control.
 * Setting DataObject records the camera, looks up its server by ServerID, drops any current
 * connection and reconnects only when the server is found and enabled. Connecting raises
 * OnConnectionComplete, whose handler then puts this camera alone in the matrix. The camera and
 * server fields are shared between the setter and that handler, so the handler depends on
 * DataObject having been set first. Disposing disconnects.
 */
using System;
using System.Text;
using System.Windows.Forms;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using SoftwareHouse.CrossFire.Common.VideoObjects;
using CalmeLio.Object.Digifort.Objects;

namespace Digifort.Client
{
    /// <summary>
    /// Live view of one camera: connects to the camera's Digifort server, when that server is
    /// enabled, and shows the camera.
    /// </summary>
    public class DigiFortCameraViewer : UserControl
    {
        private AxXDigiLiveCore.AxDigiLiveCore axDigiLiveCore1;
        private VideoCamera camera;
        private VideoServer server;

        public DigiFortCameraViewer()
        {
            axDigiLiveCore1 = new AxXDigiLiveCore.AxDigiLiveCore();
            axDigiLiveCore1.Dock = DockStyle.Fill;
            axDigiLiveCore1.OnConnectionComplete += new EventHandler(axDigiLiveCore1_OnConnectionComplete);
            Controls.Add(axDigiLiveCore1);
        }

        /// <summary>
        /// The camera to show, set by the host.
        /// </summary>
        public object DataObject
        {
            get { return camera; }
            set
            {
                camera = value as VideoCamera;
                // Null when no object has that ID or it is not a VideoServer; nothing is then
                // connected.
                server = ClientServerConnection.Instance.FindObject(typeof(DigifortServer), camera.ServerID) as VideoServer;
                // Runs before the enabled check, so the previous camera stops showing even when
                // the new one's server is missing or disabled.
                axDigiLiveCore1.Disconnect();
                if (server != null && server.Enabled)
                {
                    // The same connection string as the editor's preview.
                    UTF8Encoding encoding = new UTF8Encoding();
                    // The user and password go as Base64 of their UTF-8 bytes, e.g. "admin"
                    // becomes "YWRtaW4=".
                    string user = Convert.ToBase64String(encoding.GetBytes(server.UserID));
                    string pwd = Convert.ToBase64String(encoding.GetBytes(server.DecodedPassword));
                    axDigiLiveCore1.Connect("NA:" + server.Name + ",AD:" + server.IPAddress + ",PO:" + server.LivePort + ",US:" + user + ",PW:" + pwd + ",CM:2;", 5, true, false);
                }
            }
        }

        private void axDigiLiveCore1_OnConnectionComplete(object sender, EventArgs e)
        {
            // Clearing first leaves exactly one camera in the matrix after each reconnect.
            axDigiLiveCore1.MatrixRemoveObjects();
            axDigiLiveCore1.MatrixAddObject(4, server.Name, camera.Name, -1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                axDigiLiveCore1.Disconnect();
            }
            base.Dispose(disposing);
        }
    }
}

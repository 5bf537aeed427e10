// Stand-in for the Digifort live-video ActiveX control's wrapper (an AxHost subclass). It shows no
// video: it keeps what it is told to connect to and which camera it shows, and paints that as text.
namespace AxXDigiLiveCore
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Text;
    using System.Windows.Forms;

    public class IDigiLiveCoreEvents_OnConnectionStatusEvent
    {
        public IDigiLiveCoreEvents_OnConnectionStatusEvent(int status)
        {
            this.status = status;
        }

        public int status;
    }

    public delegate void IDigiLiveCoreEvents_OnConnectionStatusEventHandler(object sender, IDigiLiveCoreEvents_OnConnectionStatusEvent e);

    public class AxDigiLiveCore : AxHost
    {
        /// <summary>
        /// Mono's AxHost refuses to create a window off Windows; the stand-in has no ActiveX
        /// control to host, so it creates a plain control window instead.
        /// </summary>
        private static readonly Action<Control> CreateControlHandle = MakeCreateControlHandle();

        private readonly System.Windows.Forms.Label _display = new System.Windows.Forms.Label { Dock = DockStyle.Fill, BackColor = Color.Black, ForeColor = Color.White };
        private Dictionary<string, string> _connection;
        private string _camera;

        public AxDigiLiveCore() : base("7E3B3E4A-5D6B-4C1F-9A3E-2D7C9B1F0A11")
        {
            Controls.Add(_display);
            ShowState();
        }

        public event EventHandler OnConnectionComplete;

        public event IDigiLiveCoreEvents_OnConnectionStatusEventHandler OnConnectionStatus;

        public bool Connected
        {
            get { return _connection != null; }
        }

        /// <summary>The connection string of the current connection.</summary>
        public string ConnectionString { get; private set; }

        /// <summary>The camera shown in the matrix.</summary>
        public string Camera
        {
            get { return _camera; }
        }

        public int MatrixScreenStyle { get; set; }

        public void SetConfig(int bufferFrames, bool option)
        {
        }

        public void SetContextMenus(int menus, int options)
        {
        }

        public void SetMatrixSelectable(bool selectable)
        {
        }

        /// <summary>
        /// Takes "NA:server,AD:address,PO:port,US:Base64 user,PW:Base64 password,CM:mode;" and
        /// raises OnConnectionComplete.
        /// </summary>
        public bool Connect(string connection, int timeout, bool option1, bool option2)
        {
            _connection = new Dictionary<string, string>();
            foreach (string field in connection.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = field.Trim().Split(new[] { ':' }, 2);
                _connection[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
            }
            ConnectionString = connection;
            ShowState();
            if (OnConnectionStatus != null)
            {
                OnConnectionStatus(this, new IDigiLiveCoreEvents_OnConnectionStatusEvent(1));
            }
            if (OnConnectionComplete != null)
            {
                OnConnectionComplete(this, EventArgs.Empty);
            }
            return true;
        }

        public void Disconnect()
        {
            _connection = null;
            _camera = null;
            ConnectionString = null;
            ShowState();
        }

        public void MatrixRemoveObjects()
        {
            _camera = null;
            ShowState();
        }

        /// <summary>Shows the camera when connected to a server of that name; an empty camera name is refused.</summary>
        public bool MatrixAddObject(int objectType, string server, string camera, int position)
        {
            if (!Connected || _connection["NA"] != server || string.IsNullOrEmpty(camera))
            {
                return false;
            }
            _camera = camera;
            ShowState();
            return true;
        }

        protected override void CreateHandle()
        {
            CreateControlHandle(this);
        }

        private void ShowState()
        {
            if (!Connected)
            {
                _display.Text = "Not connected";
                return;
            }
            string user = Encoding.UTF8.GetString(Convert.FromBase64String(_connection["US"]));
            _display.Text = "Server: " + _connection["NA"] + "\nAddress: " + _connection["AD"] + ":" + _connection["PO"]
                + "\nUser: " + user + "\nCamera: " + (_camera ?? "(none)");
        }

        private static Action<Control> MakeCreateControlHandle()
        {
            DynamicMethod method = new DynamicMethod("CreateControlHandle", null, new[] { typeof(Control) }, typeof(AxDigiLiveCore), true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, typeof(Control).GetMethod("CreateHandle", BindingFlags.NonPublic | BindingFlags.Instance));
            il.Emit(OpCodes.Ret);
            return (Action<Control>)method.CreateDelegate(typeof(Action<Control>));
        }
    }
}

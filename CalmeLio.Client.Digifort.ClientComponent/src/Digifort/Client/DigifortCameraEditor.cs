/*
 * Edit page for a Digifort camera that embeds the AxDigiLiveCore ActiveX control to preview it. On
 * load, for a non-template camera, it looks up the camera's server and hooks the parent form's
 * enable checkbox and name text box, and it connects while the box is checked. When the control
 * reports a finished connection, a posted window message defers the follow-up to WndProc, which
 * adds the named camera to the control's matrix and shows the error label if that fails. On
 * saving, the camera gets a number unused by other cameras on its server, the server's address and
 * a camera type.
 */
using System;
using System.Windows.Forms;
using SoftwareHouse.CrossFire.Client.VideoClientComponents;
using SoftwareHouse.CrossFire.Common.VideoObjects;
using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
using CalmeLio.Object.Digifort.Objects;
using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using SoftwareHouse.CrossFire.Client.Core;
using CalmeLio.Client.Digifort.ClientComponent.Properties;

namespace Digifort.Client
{
    public class DigifortCameraEditor : VideoCameraEditControl, IClientComponentControlEvents
    {
        /// <summary>
        /// Private message posted to this control's own handle and matched in WndProc, so it must
        /// not clash with other messages the control handles.
        /// </summary>
        const int WM_CONNECTCOMMAND = 0x1EDB;
        private System.Windows.Forms.Button btnPreview;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblError;
        private AxXDigiLiveCore.AxDigiLiveCore axDigiLiveCore1;
        private CheckBox parentEnableCheckbox;
        private TextBox cameraNameTxtBox;
        /// <summary>
        /// Set on load from the camera's ServerID. DisplayCamera and Saving look the server up
        /// again by this id, so it stays 0 for template cameras.
        /// </summary>
        private VideoServer server;
        private int serverId;
        private bool connected;
        /// <summary>
        /// Posting queues the message instead of handling it at once, so WndProc runs after the
        /// ActiveX event handler has returned.
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(int hwnd, int msg, int wparam, int lparam);  

        /// <summary>
        /// Unhooks the control's events and disconnects it before disposing it, so no callbacks
        /// reach this editor during teardown; errors there are ignored.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
           try
            {
                if (axDigiLiveCore1 != null)
                {
                    axDigiLiveCore1.OnConnectionStatus -= new AxXDigiLiveCore.IDigiLiveCoreEvents_OnConnectionStatusEventHandler(axDigiLiveCore1_OnConnectionStatus);
                    axDigiLiveCore1.OnConnectionComplete -= new System.EventHandler(axDigiLiveCore1_OnConnectionComplete);
                    axDigiLiveCore1.Disconnect();
                    axDigiLiveCore1.Dispose();
                }
            }
            catch (Exception) { }
            finally
            {
                // Released even when the live-video control fails to disconnect or dispose.
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Hides the inherited number label and spinner, adds the preview button, the error label
        /// and the ActiveX control to the general tab, and loads the control's state from
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DigifortCameraEditor)); 
            this.btnPreview = new System.Windows.Forms.Button();
            this.lblError = new System.Windows.Forms.Label();
            this.axDigiLiveCore1 = new AxXDigiLiveCore.AxDigiLiveCore();
            ((System.ComponentModel.ISupportInitialize)(this.videoCameraErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numberNUpDn)).BeginInit();
            this.videoCameraTabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.axDigiLiveCore1)).BeginInit();
            this.SuspendLayout();
            // 
            // numberLbl
            // 
            this.numberLbl.Visible = false;
            // 
            // cameraTypeLbl
            // 
            this.cameraTypeLbl.Location = new System.Drawing.Point(9, 21);
            // 
            // numberNUpDn
            // 
            this.numberNUpDn.Visible = false;
            // 
            // videoCameraTabControl
            // 
            this.videoCameraTabControl.Size = new System.Drawing.Size(558, 416);
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.btnPreview);
            this.generalTabPage.Controls.Add(this.lblError);
            this.generalTabPage.Controls.Add(this.axDigiLiveCore1);
            this.generalTabPage.Size = new System.Drawing.Size(550, 390);
            this.generalTabPage.Controls.SetChildIndex(this.axDigiLiveCore1, 0);
            this.generalTabPage.Controls.SetChildIndex(this.lblError, 0);
            this.generalTabPage.Controls.SetChildIndex(this.btnPreview, 0);
            this.generalTabPage.Controls.SetChildIndex(this.cameraTypeLbl, 0);
            this.generalTabPage.Controls.SetChildIndex(this.numberLbl, 0);
            this.generalTabPage.Controls.SetChildIndex(this.cameraTypeCboBox, 0);
            this.generalTabPage.Controls.SetChildIndex(this.numberNUpDn, 0);
            // 
            // btnPreview
            // 
            this.btnPreview.Enabled = false;
            this.btnPreview.Location = new System.Drawing.Point(228, 104);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(109, 23);
            this.btnPreview.TabIndex = 5;
            this.btnPreview.Text = "Camera Preview";
            this.btnPreview.UseVisualStyleBackColor = true;
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // lblError
            // 
            this.lblError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(224, 85);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(128, 12);
            this.lblError.TabIndex = 7;
            this.lblError.Text = "\"Failed to connect!!\"";
            this.lblError.Visible = false;
            // 
            // axDigiLiveCore1
            // 
            this.axDigiLiveCore1.Location = new System.Drawing.Point(40, 140);
            this.axDigiLiveCore1.Name = "axDigiLiveCore1";
            this.axDigiLiveCore1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axDigiLiveCore1.OcxState")));
            this.axDigiLiveCore1.Size = new System.Drawing.Size(477, 235);
            this.axDigiLiveCore1.TabIndex = 8;
            // 
            // DigifortCameraEditor
            // 
            this.Name = "DigifortCameraEditor";
            this.videoCameraHelpProvider.SetShowHelp(this, true);
            this.Size = new System.Drawing.Size(558, 416);
            this.Load += new System.EventHandler(this.DigifortCameraEditor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.videoCameraErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numberNUpDn)).EndInit();
            this.videoCameraTabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.axDigiLiveCore1)).EndInit();
            this.ResumeLayout(false);
        }


        public DigifortCameraEditor()
        {
            try
            {
                InitializeComponent();
                // Replaces the designer text with the resource string; an exception in any setup
                // step is ignored.
                btnPreview.Text = CalmeLio.Client.Digifort.ClientComponent.Properties.Resources.CameraEditorPreviewButton;
                axDigiLiveCore1.SetConfig(100, false);
            }
            catch 
            {
            }
        }
        private void DigifortCameraEditor_Load(object sender, EventArgs e)
        {
            try{
                // For a template camera only the preview button is hidden. Nothing is hooked, so
                // serverId stays 0 and no preview connects.
                if ((base.DataObject as VideoCamera).Template)
                {
                    btnPreview.Visible = false;
                }
                else
                {
                    axDigiLiveCore1.OnConnectionComplete += new EventHandler(axDigiLiveCore1_OnConnectionComplete);
                    serverId = (base.DataObject as VideoCamera).ServerID;
                    server = ClientServerConnection.Instance.FindObject(typeof(DigifortServer), serverId) as VideoServer;

                    try
                    {
                        // If the checkbox or the name box is not found, indexing [0] throws and
                        // the inner catch skips the rest. cameraNameTxtBox then stays null, and
                        // WndProc adds no camera.
                        parentEnableCheckbox = (CheckBox)ParentForm.Controls.Find(Resources.CameraEditorParentEnabledCheckBox, true)[0];
                        parentEnableCheckbox.CheckedChanged += new EventHandler(parentEnableCheckbox_CheckedChanged);
                        // Called once by hand so that the preview matches the box's state when the
                        // page loads.
                        parentEnableCheckbox_CheckedChanged(parentEnableCheckbox, e);
                        // set camera name text box
                        cameraNameTxtBox = (TextBox)ParentForm.Controls.Find("nameTextBox", true)[0];
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reconnects the control to the camera's server. User and password are sent as Base64 of
        /// their UTF-8 bytes, so "admin" becomes "YWRtaW4=".
        /// </summary>
        private void DisplayCamera()
        {
            try
            {
                server = ClientServerConnection.Instance.FindObject(typeof(DigifortServer), serverId) as VideoServer;
                // If no server is found, server.Enabled throws and the catch leaves the control as
                // it was.
                if (server.Enabled)
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    string user = Convert.ToBase64String(encoding.GetBytes(server.UserID));
                    string pwd = Convert.ToBase64String(encoding.GetBytes(server.DecodedPassword));
                    axDigiLiveCore1.SetContextMenus(4, 0);
                    // Comma-separated key:value pairs ending in ';': server name, address, live
                    // port, the encoded user and password, and CM:2.
                    String serverString = "NA:"+server.Name + ",AD:" + server.IPAddress + ",PO:" + server.LivePort + ",US:" + user + ",PW:" + pwd + ",CM:2;";
                    // Disconnecting first means each call starts from a disconnected control,
                    // whether it comes from a preview click or from the checkbox.
                    axDigiLiveCore1.Disconnect();
                    connected = axDigiLiveCore1.Connect(serverString, 5, true, false);
                }
                else
                {
                    axDigiLiveCore1.Disconnect();
                }
            }
            catch
            {
            }
        }
        private void axDigiLiveCore1_OnConnectionComplete(object sender, EventArgs e)
        {
            // Defers the matrix setup to WndProc by posting WM_CONNECTCOMMAND to this control's
            // own window.
            PostMessage(Handle.ToInt32(), WM_CONNECTCOMMAND, 0, 0);
        }
        protected override void WndProc(ref Message m)
        {
            try
            {
                bool added;
                switch (m.Msg)
                {
                    case WM_CONNECTCOMMAND:
                        {

                            if (cameraNameTxtBox != null)
                            {
                                // Clears the matrix so that a repeated connection does not add the
                                // camera a second time.
                                axDigiLiveCore1.MatrixRemoveObjects();
                                axDigiLiveCore1.MatrixScreenStyle = 1399;
                                // Adds the camera whose name is in the parent form's name box,
                                // trimmed, on this server. A false result shows the error label
                                // and a true one hides it.
                                added = axDigiLiveCore1.MatrixAddObject(4, server.Name, cameraNameTxtBox.Text.Trim(), -1);
                                if (!added)
                                {
                                    lblError.Visible = true;
                                }
                                else
                                {
                                    lblError.Visible = false;
                                }
                            }

                            // Runs even when the name box was never found.
                            axDigiLiveCore1.SetMatrixSelectable(false);

                        }
                        break;
                }
            }
            catch
            {
            }
            // Every message, WM_CONNECTCOMMAND included, still goes to the base handler.
            base.WndProc(ref m);
        }
        private void axDigiLiveCore1_OnConnectionStatus(object sender, AxXDigiLiveCore.IDigiLiveCoreEvents_OnConnectionStatusEvent e)
        {
           
        }

        private void parentEnableCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
                // Checked enables the preview button and connects; unchecked disables it and
                // disconnects.
                if ((sender as CheckBox).Checked)
                {

                    btnPreview.Enabled = true;
                    DisplayCamera();
                }
                else
                {
                    btnPreview.Enabled = false;
                    axDigiLiveCore1.Disconnect();
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                DisplayCamera();
            }
            catch
            {
            }
        }

        #region PropertyPage Saving
        void IClientComponentControlEvents.Canceled(object sender, EventArgs args)
        {
        }

        void IClientComponentControlEvents.Saved(object sender, SaveObjectEventArgs args)
        {
        }

        void IClientComponentControlEvents.Saving(object sender, SaveObjectEventArgs args)
        {
            int i;
            List<int> otherNumbers = null;
            try
            {
                // If DataObject is not a VideoCamera, camera is null and the first use throws into
                // the catch, so nothing is set.
                VideoCamera camera = base.DataObject as VideoCamera;
                // The server is looked up again because its camera list may have changed since
                // load.
                server = ClientServerConnection.Instance.FindObject(typeof(DigifortServer), serverId) as VideoServer;
                otherNumbers = new List<int>();
                if (!camera.Template)
                {
                    if (server != null && server.Container.Count > 0)
                    {
                        for (i = 0; i < server.Container.Count;i++)
                        {
                            if (server.Container[i] is DigifortCamera)
                            {
                                DigifortCamera otherCamera = (server.Container[i] as DigifortCamera);
                                // The numbers of all other cameras are taken, duplicate names included.
                                if (otherCamera.ObjectID != camera.ObjectID)
                                {
                                    otherNumbers.Add(otherCamera.Number);
                                }
                            }
                        }
                    }
                    // A camera keeps a number that no other camera on the server has; otherwise it
                    // takes the one after the count of the other cameras or after their highest
                    // number, whichever is greater, so 4 with three other cameras numbered 1 to 3.
                    if (camera.Number < 1 || otherNumbers.Contains(camera.Number))
                    {
                        // DefaultIfEmpty yields 0 when there are no other cameras, so the first
                        // camera gets number 1 instead of Max throwing on an empty list.
                        camera.Number = Math.Max(otherNumbers.Count, otherNumbers.DefaultIfEmpty().Max()) + 1;
                    }
                    // With no server found there is no address to set; the camera type below is
                    // still set.
                    if (server != null)
                    {
                        camera.IPAddress = server.IPAddress;
                    }
                }
                // Index 1 in the type box selects PTZ. Any other index, including -1 for no
                // selection, selects Fixed, and this runs for templates too.
                if (cameraTypeCboBox.SelectedIndex == 1)
                {
                    VideoCamera.CameraType = VideoCameraType.PTZ;
                }
                else
                {
                    VideoCamera.CameraType = VideoCameraType.Fixed;
                }

                if (camera.Template)
                {
                    return;
                }

            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Help topic and help file the page's help provider opens.
        /// </summary>
        public override string HelpKeyWord
        {
            get
            {
                return "ConfiguringtheDigifortCamera.htm";
            }
        }

        public override string HelpNameSpace
        {
            get
            {
                return "help\\DigifortVideoIntegrationOnlineHelp.chm";
            }
        }

    }
}

/*
 * Drives the camera client component's editor and viewer on a real form, reading their private
 * controls through reflection, and runs the reset executor and the reset action configuration
 * against the shared host store. ShowEditor places the editor beside an enabled check box and a
 * name box, and the tests steer the editor only through those two controls, the combo box inside
 * it and the stored server. Cameras are tied to a server saved through HostTest, and that server's
 * later changes in the store are what the preview and viewer tests watch.
 */
namespace CalmeLio.Digifort.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    using AxXDigiLiveCore;
    using CalmeLio.Client.Digifort.ClientComponent;
    using CalmeLio.Client.Digifort.ClientComponent.ActionComponent;
    using CalmeLio.Object.Digifort.Objects;
    using global::Digifort.Client;
    using SoftwareHouse.CrossFire.Client.Actions;
    using SoftwareHouse.CrossFire.Client.Core;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.Interfaces;
    using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
    using Xunit;

    public class ClientTests : HostTest
    {
        private readonly DigifortCameraClientComponent _component = new DigifortCameraClientComponent();
        private readonly Form _form = new Form();
        /// <summary>
        /// Starts checked; the preview follows this box, so unchecking it is how a test turns the
        /// preview off. Its name is set in ShowEditor.
        /// </summary>
        private readonly CheckBox _enabled = new CheckBox { Checked = true };
        /// <summary>
        /// The editor takes the camera name from this box, trimmed, as
        /// ConnectionCompleteShowsTheNamedCameraOrTheError shows.
        /// </summary>
        private readonly TextBox _name = new TextBox { Name = "nameTextBox" };

        public override void Dispose()
        {
            _form.Dispose();
            base.Dispose();
        }

        /// <summary>The host's edit form: the editor beside the enabled check box and the name box.</summary>
        private DigifortCameraEditor ShowEditor(DigifortCamera camera)
        {
            // The check box is given the string that the editor assembly's resources hold under
            // this key, which is what ties it to the editor; it is named before the controls join
            // the form.
            _enabled.Name = new ResourceManager("CalmeLio.Client.Digifort.ClientComponent.Properties.Resources", typeof(DigifortCameraEditor).Assembly).GetString("CameraEditorParentEnabledCheckBox");
            DigifortCameraEditor editor = (DigifortCameraEditor)_component.ClientComponentEditUI;
            editor.DataObject = camera;
            _form.Controls.AddRange(new Control[] { editor, _enabled, _name });
            _form.Show();
            // DoEvents handles the messages queued by Show, so the editor's handle exists and its
            // load work has run before the test reads it.
            Application.DoEvents();
            return editor;
        }

        [Fact]
        public void ComponentGivesNewEditorsAndRegistersTheResetExecutor()
        {
            // Two reads give two different objects, so the component builds a new editor on each
            // read.
            Assert.NotSame(_component.ClientComponentEditUI, _component.ClientComponentEditUI);
            Assert.IsType<DigifortCameraEditor>(_component.ClientComponentEditUI);
            Assert.Equal(typeof(DigifortServer), _component.ServerType);

            _component.RegisterExecutors();

            Assert.IsType<DigifortResetInput>(_component.Executors[typeof(DigifortResetInput).FullName]);
        }

        [Fact]
        public void PreviewFollowsTheEnabledCheckBoxAndTheServer()
        {
            DigifortServer server = NewServer(FreePort());
            DigifortCameraEditor editor = ShowEditor(new DigifortCamera { ServerID = server.ObjectID });
            AxDigiLiveCore live = Field<AxDigiLiveCore>(editor, "axDigiLiveCore1");
            Button preview = Field<Button>(editor, "btnPreview");
            Assert.True(preview.Enabled);
            // Expected: the server's name S, its address and the live port 8600 from NewServer
            // rather than the random remote port, then the user, password and CM fields.
            Assert.Equal("NA:S,AD:127.0.0.1,PO:8600,US:YWRtaW4=,PW:c2VjcmV0,CM:2;", live.ConnectionString);

            _enabled.Checked = false;
            Assert.False(live.Connected || preview.Enabled);
            _enabled.Checked = true;
            // Disconnecting by hand first means only the click can bring the connection back.
            live.Disconnect();
            preview.PerformClick();
            Assert.True(live.Connected);

            // With the server disabled in the store, a click no longer connects, so the editor
            // checks the server again on each click.
            Set(server, "Enabled", false);
            preview.PerformClick();
            Assert.False(live.Connected);
        }

        [Fact]
        public void ConnectionCompleteShowsTheNamedCameraOrTheError()
        {
            DigifortServer server = NewServer(FreePort());
            DigifortCameraEditor editor = ShowEditor(new DigifortCamera { ServerID = server.ObjectID });
            // WndProc is protected, so reflection calls it; both calls send the same message and
            // differ only in the name box text.
            MethodInfo wndProc = typeof(DigifortCameraEditor).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            Label error = Field<Label>(editor, "lblError");

            // Surrounding spaces are trimmed, so " Lobby " gives camera Lobby and the error label
            // stays hidden.
            _name.Text = " Lobby ";
            wndProc.Invoke(editor, new object[] { Message.Create(editor.Handle, 0x1EDB, IntPtr.Zero, IntPtr.Zero) });
            Assert.Equal("Lobby", Field<AxDigiLiveCore>(editor, "axDigiLiveCore1").Camera);
            Assert.False(error.Visible);

            // A name of only spaces trims to nothing, and the editor shows its error label
            // instead.
            _name.Text = "  ";
            wndProc.Invoke(editor, new object[] { Message.Create(editor.Handle, 0x1EDB, IntPtr.Zero, IntPtr.Zero) });
            Assert.True(error.Visible);
        }

        [Fact]
        public void TemplateCameraHasNoPreviewAndKeepsItsNumber()
        {
            // Template cameras skip the numbering checked in
            // SavingNumbersTheCameraAndSetsAddressAndType, so Number 9 survives Saving.
            DigifortCamera camera = new DigifortCamera { Template = true, Number = 9 };
            DigifortCameraEditor editor = ShowEditor(camera);

            ((IClientComponentControlEvents)editor).Saving(_form, new SaveObjectEventArgs());

            Assert.False(Field<Button>(editor, "btnPreview").Visible);
            Assert.Equal(9, camera.Number);
        }

        [Fact]
        public void SavingNumbersTheCameraAndSetsAddressAndType()
        {
            DigifortServer server = NewServer(FreePort());
            // Three cameras on this server hold numbers 1 to 3, so the new camera is numbered 4
            // when saved.
            DigifortCamera lobby = Save(new DigifortCamera { Name = "Lobby", ServerID = server.ObjectID, Number = 1 });
            Save(new DigifortCamera { Name = "LOBBY", ServerID = server.ObjectID, Number = 2 });
            Save(new DigifortCamera { Name = "Gate", ServerID = server.ObjectID, Number = 3 });
            DigifortCamera camera = new DigifortCamera { ServerID = server.ObjectID };
            DigifortCameraEditor editor = ShowEditor(camera);
            // The type selector is the first combo box in a depth-first walk of the editor's
            // controls; index 1 maps to PTZ, index 0 to Fixed.
            ComboBox type = AllControls(editor).OfType<ComboBox>().First();

            type.SelectedIndex = 1;
            ((IClientComponentControlEvents)editor).Saving(_form, new SaveObjectEventArgs());
            Assert.Equal(new object[] { 4, "127.0.0.1", VideoCameraType.PTZ }, new object[] { camera.Number, camera.IPAddress, camera.CameraType });

            type.SelectedIndex = 0;
            ((IClientComponentControlEvents)editor).Saving(_form, new SaveObjectEventArgs());
            Assert.Equal(VideoCameraType.Fixed, camera.CameraType);

            // Saving a camera that is already stored keeps its number 1 rather than renumbering
            // it.
            DigifortCamera existing = Stored(lobby);
            ((IClientComponentControlEvents)ShowEditor(existing)).Saving(_form, new SaveObjectEventArgs());
            Assert.Equal(1, existing.Number);
        }

        [Fact]
        public void ViewerShowsTheCameraOfAnEnabledServerOnly()
        {
            DigifortServer server = NewServer(FreePort());
            DigifortCamera camera = NewCamera(server, "Lobby");
            DigiFortCameraViewer viewer = (DigiFortCameraViewer)_component.ClientComponentViewUI;
            AxDigiLiveCore live = Field<AxDigiLiveCore>(viewer, "axDigiLiveCore1");

            viewer.DataObject = Stored(camera);
            Assert.Equal("Lobby", live.Camera);
            Assert.Equal("NA:S,AD:127.0.0.1,PO:8600,US:YWRtaW4=,PW:c2VjcmV0,CM:2;", live.ConnectionString);

            Set(server, "Enabled", false);
            viewer.DataObject = Stored(camera);
            Assert.False(live.Connected);
        }

        [Fact]
        public void AcknowledgeVideolossClearsVideoLossOnly()
        {
            DigifortServer server = NewServer(FreePort());
            // Only this camera starts with Videoloss set; Gate's flag is already clear.
            DigifortCamera lost = Save(new DigifortCamera { Name = "Lobby", ServerID = server.ObjectID, Videoloss = true });
            DigifortCamera fine = NewCamera(server, "Gate");
            _component.RegisterExecutors();
            var executor = _component.Executors[typeof(DigifortResetInput).FullName];
            int changes = 0;
            EventHandler count = (sender, e) => changes++;
            // Counts change notifications for any camera; it is unregistered before the asserts,
            // so only the two executions count.
            Host.RegisterTypeClientCallback(typeof(ObjectChangedEventArgs), new[] { typeof(DigifortCamera).FullName }, count, NotificationReturn.Always);

            executor.Target = lost.ObjectKey;
            Assert.Equal(true, executor.Execute(EventArgs.Empty));
            executor.Target = fine.ObjectKey;
            executor.Execute(EventArgs.Empty);
            Host.UnregisterClientCallback(typeof(ObjectChangedEventArgs), count);

            Assert.False(Stored(lost).Videoloss);
            // One change for two executions: running on a camera without video loss writes
            // nothing.
            Assert.Equal(1, changes);
            // Unlike DigiReset, this executor answers true both from ShowOnContextMenu and from
            // ShowFlag.
            Assert.True(executor.ShowOnContextMenu && DigifortResetInput.ShowFlag());
        }

        [Fact]
        public void ResetInputConfigurationTargetsCamerasAndOpensItsEditor()
        {
            var configuration = new CalmeLio.Client.Digifort.ClientComponent.Action.ResetInput();

            Assert.Equal(typeof(DigifortCamera).FullName, configuration.ActionObject.TargetType);
            Assert.Equal(typeof(CalmeLio.Client.Digifort.ClientComponent.Action.ResetInput).FullName, configuration.ActionObject.ConfigurationType);
            // The action describes setting Videoloss to 0; Property and Value are compared
            // together as objects.
            Assert.Equal(new object[] { "Videoloss", 0 }, new[] { configuration.ActionObject.Property, configuration.ActionObject.Value });
            Assert.Contains(AllControls(((IActionConfiguration)configuration).Editor), c => c.Text == "Videoloss");
        }

        [Fact]
        public void DigiResetShowsOnTheContextMenuWithoutItsFlag()
        {
            Assert.True(new DigiReset().ShowOnContextMenu);
            Assert.False(DigiReset.ShowFlag());
        }

        /// <summary>
        /// Lists every descendant of parent depth first, each control followed by its own subtree;
        /// parent itself is left out, and a control without children gives an empty array.
        /// </summary>
        private static Control[] AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c))).ToArray();
        }
    }
}

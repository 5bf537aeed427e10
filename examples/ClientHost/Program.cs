// Does the host client's part for the camera plug-in, against the in-memory host stand-in: a
// DigifortServer with two cameras (Lobby with video loss), the plug-in's camera editor on a form
// with the host's enabled check box and name box, a Save button that raises Saving, the camera
// view, the cameras' context menu built from the plug-in's executors, and the action
// configuration's editor.
namespace ClientHost
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    using CalmeLio.Object.Digifort.Objects;
    using SoftwareHouse.CrossFire.Client.ClientComponentsFramework;
    using SoftwareHouse.CrossFire.Client.Core;
    using SoftwareHouse.CrossFire.Client.VideoClientComponents;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.Interfaces;

    public static class Program
    {
        /// <summary>
        /// The same shared host instance the plug-in reads through ClientServerConnection.Instance,
        /// so objects saved here are the ones it finds.
        /// </summary>
        private static readonly ClientServerConnection Host = ClientServerConnection.Instance;

        [STAThread]
        public static void Main()
        {
            DigifortServer server = new DigifortServer { Name = "Digifort", IPAddress = "127.0.0.1", LivePort = 8600, UserID = "admin", DecodedPassword = "secret", Enabled = true };
            Host.SaveObject(server);
            // Cameras point at the server through ServerID; Lobby's Videoloss makes it show
            // "(video loss)" in the list below.
            Host.SaveObject(new DigifortCamera { Name = "Lobby", ServerID = server.ObjectID, Enabled = true, Videoloss = true });
            Host.SaveObject(new DigifortCamera { Name = "Gate", ServerID = server.ObjectID, Enabled = true });

            Assembly plugin = Assembly.Load("CalmeLio.Client.Digifort.ClientComponent");
            // First throws when no type in the plug-in carries a ClientComponent attribute for
            // DigifortCamera.
            Type componentType = plugin.GetTypes().First(t => t.GetCustomAttributes<ClientComponentAttribute>().Any(a => a.ObjectType == typeof(DigifortCamera)));
            VideoCameraClientComponentBase component = (VideoCameraClientComponentBase)Activator.CreateInstance(componentType);
            // Must run before the context menu reads component.Executors, which is empty until
            // then.
            component.RegisterExecutors();

            Form form = new Form { Text = "Digifort camera", ClientSize = new Size(880, 640) };
            VideoCameraEditControl editor = (VideoCameraEditControl)UserInterface<ClientComponentEditUIAttribute>(component);
            // A fresh camera, not Lobby or Gate, so the editor changes only this object.
            DigifortCamera camera = new DigifortCamera { ServerID = server.ObjectID, Enabled = true };
            editor.DataObject = camera;
            // The check box takes whatever name the plug-in's resources give under that key, not a
            // fixed string.
            string enabledName = new ResourceManager("CalmeLio.Client.Digifort.ClientComponent.Properties.Resources", plugin).GetString("CameraEditorParentEnabledCheckBox");
            CheckBox enabled = new CheckBox { Name = enabledName, Text = "Enabled", Checked = true, Location = new Point(570, 10) };
            TextBox name = new TextBox { Name = "nameTextBox", Text = "Lobby", Location = new Point(570, 40), Width = 200 };
            Label saved = new Label { Location = new Point(570, 100), Size = new Size(300, 60) };
            Button save = new Button { Text = "Save", Location = new Point(570, 70) };
            save.Click += (sender, e) =>
            {
                // The name is copied before Saving so the editor sees it; the label then reads
                // back the Number, IPAddress and CameraType left on the camera after Saving.
                camera.Name = name.Text;
                ((IClientComponentControlEvents)editor).Saving(form, new SaveObjectEventArgs());
                saved.Text = "Number: " + camera.Number + "\nIP address: " + camera.IPAddress + "\nCamera type: " + camera.CameraType;
            };

            ListBox cameras = new ListBox { FormattingEnabled = true, Location = new Point(10, 430), Size = new Size(200, 120) };
            Control view = UserInterface<ClientComponentViewUIAttribute>(component);
            view.SetBounds(220, 430, 320, 200);
            Action showCameras = () =>
            {
                // Clear resets the selection, so the index is kept and restored; Math.Max turns -1
                // (nothing selected) into the first item.
                int selected = cameras.SelectedIndex;
                // Fetched again on each refresh, so the list reflects changes that executors made
                // through the host.
                DigifortServer found = (DigifortServer)Host.FindObject(typeof(DigifortServer), server.ObjectID);
                cameras.Items.Clear();
                cameras.Items.AddRange(Enumerable.Range(0, found.Container.Count).Select(i => found.Container[i]).ToArray());
                cameras.SelectedIndex = Math.Max(selected, 0);
            };
            // Items stay DigifortCamera objects, so SelectedItem can be cast; only the shown text
            // gets the suffix.
            cameras.Format += (sender, e) => e.Value = ((DigifortCamera)e.ListItem).Name + (((DigifortCamera)e.ListItem).Videoloss ? " (video loss)" : string.Empty);
            showCameras();
            // The view is typed as Control, so DataObject is set by reflection.
            cameras.SelectedIndexChanged += (sender, e) => view.GetType().GetProperty("DataObject").SetValue(view, cameras.SelectedItem);
            // Needed once by hand, because the selection made in showCameras happened before this
            // handler was attached.
            view.GetType().GetProperty("DataObject").SetValue(view, cameras.SelectedItem);
            cameras.ContextMenuStrip = new ContextMenuStrip();
            cameras.ContextMenuStrip.Opening += (sender, e) =>
            {
                // Rebuilt on every opening from the executors shown on the context menu.
                cameras.ContextMenuStrip.Items.Clear();
                foreach (Executor executor in component.Executors.Values.Where(x => x.ShowOnContextMenu))
                {
                    // A local per item, so each menu entry's handler keeps its own executor.
                    Executor chosen = executor;
                    string text = chosen is ManualActionExecutor ? ((ManualActionExecutor)chosen).Name : chosen.GetType().Name;
                    cameras.ContextMenuStrip.Items.Add(text, null, (s, a) =>
                    {
                        // The target is taken from the selection when the entry is clicked, not
                        // when the menu was built.
                        chosen.Target = ((DigifortCamera)cameras.SelectedItem).ObjectKey;
                        chosen.Execute(EventArgs.Empty);
                        // Refreshes so a change the executor made, such as video loss, shows at
                        // once.
                        showCameras();
                    });
                }
                // With no entries the menu is not opened at all.
                e.Cancel = cameras.ContextMenuStrip.Items.Count == 0;
            };

            Button configure = new Button { Text = "Reset input action...", Location = new Point(570, 430), AutoSize = true };
            configure.Click += (sender, e) =>
            {
                // ConfigurationType names a type that is looked up in the plug-in assembly and
                // created with its parameterless constructor.
                IActionConfiguration configuration = (IActionConfiguration)Activator.CreateInstance(plugin.GetType(new ResetInput().ConfigurationType));
                Form dialog = new Form { Text = "Reset input action", ClientSize = new Size(320, 120) };
                dialog.Controls.Add(configuration.Editor);
                dialog.ShowDialog(form);
            };

            form.Controls.AddRange(new Control[] { editor, enabled, name, save, saved, cameras, view, configure });
            Application.Run(form);
        }

        /// <summary>The component's user interface marked with the attribute.</summary>
        private static Control UserInterface<T>(object component) where T : Attribute
        {
            // Takes the first public property carrying T and casts its value to Control; First
            // throws when none has it.
            return (Control)component.GetType().GetProperties().First(p => p.IsDefined(typeof(T))).GetValue(component);
        }
    }
}

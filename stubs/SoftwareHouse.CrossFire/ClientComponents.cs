// Stand-in for the host access-control framework: the client component bases, the video camera
// edit page and the attributes the host reads to find a component's user interfaces.
namespace SoftwareHouse.CrossFire.Client.Core
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ClientComponentAttribute : Attribute
    {
        public ClientComponentAttribute(Type objectType)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; private set; }

        public string DefaultVerb { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ClientComponentEditUIAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ClientComponentViewUIAttribute : Attribute
    {
    }

    public class SaveObjectEventArgs : EventArgs
    {
    }

    /// <summary>Raised by the host's edit form around saving its object.</summary>
    public interface IClientComponentControlEvents
    {
        void Canceled(object sender, EventArgs args);
        void Saved(object sender, SaveObjectEventArgs args);
        void Saving(object sender, SaveObjectEventArgs args);
    }
}

namespace SoftwareHouse.CrossFire.Client.VideoClientComponents
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using SoftwareHouse.CrossFire.Client.ClientComponentsFramework;
    using SoftwareHouse.CrossFire.Common.VideoObjects;

    public abstract class VideoCameraClientComponentBase
    {
        private readonly Dictionary<string, Executor> _executors = new Dictionary<string, Executor>();

        /// <summary>Executors by name; the host builds the object's commands and context menu from them.</summary>
        public Dictionary<string, Executor> Executors
        {
            get { return _executors; }
        }

        public abstract Type ServerType { get; }

        public virtual void RegisterExecutors()
        {
        }
    }

    /// <summary>The host's camera edit page: a General tab with the camera number and type.</summary>
    public class VideoCameraEditControl : UserControl
    {
        protected TabControl videoCameraTabControl;
        protected TabPage generalTabPage;
        protected Label numberLbl;
        protected NumericUpDown numberNUpDn;
        protected Label cameraTypeLbl;
        protected ComboBox cameraTypeCboBox;
        protected ErrorProvider videoCameraErrorProvider;
        protected HelpProvider videoCameraHelpProvider;

        public VideoCameraEditControl()
        {
            videoCameraErrorProvider = new ErrorProvider();
            videoCameraHelpProvider = new HelpProvider();
            numberLbl = new Label { Text = "Number", Location = new System.Drawing.Point(9, 48), AutoSize = true };
            numberNUpDn = new NumericUpDown { Location = new System.Drawing.Point(100, 46), Maximum = int.MaxValue };
            cameraTypeLbl = new Label { Text = "Camera type", Location = new System.Drawing.Point(9, 48), AutoSize = true };
            cameraTypeCboBox = new ComboBox { Location = new System.Drawing.Point(100, 18), DropDownStyle = ComboBoxStyle.DropDownList };
            cameraTypeCboBox.Items.AddRange(new object[] { "Fixed", "PTZ" });
            generalTabPage = new TabPage("General");
            generalTabPage.Controls.AddRange(new Control[] { numberLbl, numberNUpDn, cameraTypeLbl, cameraTypeCboBox });
            videoCameraTabControl = new TabControl { Dock = DockStyle.Fill };
            videoCameraTabControl.TabPages.Add(generalTabPage);
            Controls.Add(videoCameraTabControl);
        }

        /// <summary>The object being edited, set by the host.</summary>
        public object DataObject { get; set; }

        public VideoCamera VideoCamera
        {
            get { return DataObject as VideoCamera; }
        }

        public virtual string HelpKeyWord
        {
            get { return string.Empty; }
        }

        public virtual string HelpNameSpace
        {
            get { return string.Empty; }
        }
    }
}

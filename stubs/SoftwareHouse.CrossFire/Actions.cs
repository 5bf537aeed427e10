// Stand-in for the host access-control framework: actions, their configurations and the client's
// executors that run an action on the object the host gives them.
namespace SoftwareHouse.CrossFire.Common.Interfaces
{
    using System.Windows.Forms;
    using SoftwareHouse.CrossFire.Common.Core;

    public interface ICauseListAction
    {
    }

    public interface ITargetAction
    {
    }

    public interface IActionExecutor
    {
        void Execute(ObjectKey target);
    }

    public interface IActionConfiguration
    {
        Control Editor { get; }
    }
}

namespace SoftwareHouse.CrossFire.Common.Actions
{
    using System;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.Interfaces;

    /// <summary>Sets Property to Value on the target object through the host connection.</summary>
    [Serializable]
    public class SetProperty : IActionExecutor
    {
        public string Property { get; set; }
        public object Value { get; set; }
        public string ConfigurationType { get; set; }
        public string TargetType { get; set; }

        public void Execute(ObjectKey target)
        {
            ClientServerConnection.Instance.UpdateObject(target, new string[] { Property }, new object[] { Value });
        }
    }
}

namespace SoftwareHouse.CrossFire.Client.Actions
{
    using System.Globalization;
    using System.Windows.Forms;
    using SoftwareHouse.CrossFire.Common.Actions;

    /// <summary>Configuration of a SetProperty action, with a plain editor of its property and value.</summary>
    public class SetPropertyActionBase
    {
        public SetProperty ActionObject { get; set; }

        public virtual Control Editor
        {
            get
            {
                TableLayoutPanel editor = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
                editor.Controls.Add(new Label { Text = "Property", AutoSize = true });
                TextBox property = new TextBox { Name = "propertyTextBox", Text = ActionObject.Property };
                property.TextChanged += (sender, e) => ActionObject.Property = property.Text;
                editor.Controls.Add(property);
                editor.Controls.Add(new Label { Text = "Value", AutoSize = true });
                TextBox value = new TextBox { Name = "valueTextBox", Text = string.Format(CultureInfo.InvariantCulture, "{0}", ActionObject.Value) };
                value.TextChanged += (sender, e) => ActionObject.Value = value.Text;
                editor.Controls.Add(value);
                return editor;
            }
        }
    }
}

namespace SoftwareHouse.CrossFire.Client.ClientComponentsFramework
{
    using System;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.Interfaces;

    /// <summary>A command of a client component, run on the object the host sets as Target.</summary>
    public class Executor
    {
        public ObjectKey Target { get; set; }

        public virtual bool ShowOnContextMenu
        {
            get { return false; }
        }

        protected virtual bool CanExecute()
        {
            return Target != null;
        }

        /// <summary>Answers whether anything was run.</summary>
        public virtual object Execute(EventArgs args)
        {
            return false;
        }
    }

    /// <summary>Runs its action on the target.</summary>
    public class ManualActionExecutor : Executor
    {
        private readonly bool _showOnContextMenu;

        public ManualActionExecutor(string name, string description, IActionExecutor action, bool showOnContextMenu)
        {
            Name = name;
            Action = action;
            _showOnContextMenu = showOnContextMenu;
        }

        public string Name { get; private set; }

        public IActionExecutor Action { get; private set; }

        public override bool ShowOnContextMenu
        {
            get { return _showOnContextMenu; }
        }

        public override object Execute(EventArgs args)
        {
            if (!CanExecute())
            {
                return false;
            }
            Action.Execute(Target);
            return true;
        }
    }
}

namespace SoftwareHouse.NextGen.Client.ClientComponents.OutputComponent
{
    using SoftwareHouse.CrossFire.Client.ClientComponentsFramework;

    /// <summary>The host's output-activation executor; activating outputs is the host's work and is not rebuilt.</summary>
    public class ActivateOutput : Executor
    {
    }
}

using System;
using SoftwareHouse.CrossFire.Client.Actions;
using SoftwareHouse.CrossFire.Common.Interfaces;
using CalmeLio.Client.Digifort.ClientComponent;
using System.Windows.Forms;
using CalmeLio.Client.Digifort.ClientComponent.ActionComponent;
using CalmeLio.Client.Digifort.ClientComponent.Properties;
using CalmeLio.Object.Digifort.Objects;

namespace CalmeLio.Client.Digifort.ClientComponent.Action
{
    /// <summary>
    /// Action configuration that targets Digifort cameras.
    /// </summary>
    public class ResetInput : SetPropertyActionBase, IActionConfiguration
    {
        public ResetInput()
        {
            CalmeLio.Object.Digifort.Objects.ResetInput ResetInput = new CalmeLio.Object.Digifort.Objects.ResetInput();
            // Restricts the action to DigifortCamera targets.
            ResetInput.TargetType = typeof(DigifortCamera).FullName;
            // Inside this constructor the name ResetInput refers to the local variable, but typeof
            // still resolves to this configuration class.
            ResetInput.ConfigurationType = typeof(ResetInput).FullName;
            this.ActionObject = ResetInput;
        }


        public override Control Editor
        {
            get
            {
                Control c = base.Editor;
                return c;
            }
        }



    }
}

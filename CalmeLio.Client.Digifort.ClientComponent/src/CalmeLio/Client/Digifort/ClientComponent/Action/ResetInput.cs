/*
 * Builds a reset-input action configuration: the constructor creates the object-layer ResetInput,
 * limits it to DigifortCamera targets, records this class as its configuration type, and stores it
 * as ActionObject. The editor comes from the base class unchanged.
 */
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
            CalmeLio.Object.Digifort.Objects.ResetInput resetInput = new CalmeLio.Object.Digifort.Objects.ResetInput();
            // Restricts the action to DigifortCamera targets.
            resetInput.TargetType = typeof(DigifortCamera).FullName;
            // Records this client-side class, not the same-named object class in the other
            // namespace, as the configuration type.
            resetInput.ConfigurationType = typeof(ResetInput).FullName;
            this.ActionObject = resetInput;
        }


        public override Control Editor
        {
            get
            {
                return base.Editor;
            }
        }



    }
}

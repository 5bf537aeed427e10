/*
 * Defines an action that sets the Videoloss property through SetProperty and names the client
 * component used to configure it.
 */
namespace CalmeLio.Object.Digifort.Objects
{
    using System;
    using SoftwareHouse.CrossFire.Common.Actions;
    using SoftwareHouse.CrossFire.Common.Interfaces;

    [Serializable]
    public class ResetInput : SetProperty, ICauseListAction, ITargetAction, IActionExecutor
    {
        public ResetInput()
        {
            this.Property = "Videoloss";
            // Convert.ToInt32(false) yields 0, so the property is set to the integer 0.
            this.Value = Convert.ToInt32(false);
            this.ConfigurationType = "CalmeLio.Client.Digifort.ClientComponent.Action.ResetInput";
        }
    }
}

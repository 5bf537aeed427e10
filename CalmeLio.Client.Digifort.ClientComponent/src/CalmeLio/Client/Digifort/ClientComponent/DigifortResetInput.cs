/*
 * ResetInput subclass that adds nothing of its own; its static flag is separate from ResetInput's
 * private one and is not used.
 */
using SoftwareHouse.CrossFire.Client.ClientComponentsFramework;
using SoftwareHouse.CrossFire.Common.Interfaces;
using CalmeLio.Client.Digifort.ClientComponent.ActionComponent;
using CalmeLio.Client.Digifort.ClientComponent.Properties;


namespace CalmeLio.Client.Digifort.ClientComponent
{
    public class DigifortResetInput : ResetInput
    {
        static bool show = false;

        public DigifortResetInput()
            : base()
        {
        }

    }

}

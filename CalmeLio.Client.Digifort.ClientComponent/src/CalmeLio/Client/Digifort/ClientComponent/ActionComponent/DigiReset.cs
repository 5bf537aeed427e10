/*
 * Output action that always asks to appear on the context menu; nothing shown sets its static
 * flag, so ShowFlag returns false.
 */
using SoftwareHouse.NextGen.Client.ClientComponents.OutputComponent;

namespace CalmeLio.Client.Digifort.ClientComponent.ActionComponent
{
    public class DigiReset : ActivateOutput
    {
        static bool show = false;

        public DigiReset() :
            base()
        {
        }

        public static bool ShowFlag()
        {
            return show;
        }

        public override bool ShowOnContextMenu
        {

            get
            {
                return true;
            }
        }
    }
}

/*
 * Manual action executor built with the name "AcknowledgeVideoloss" and a new
 * CalmeLio.Object.Digifort.Objects.ResetInput. Reading ShowOnContextMenu sets the shared static
 * flag, so ShowFlag returns true only once that property has been read. CanExecute and Execute
 * pass straight to the base.
 */
using System;
using SoftwareHouse.CrossFire.Client.ClientComponentsFramework;
using CalmeLio.Client.Digifort.ClientComponent;
using SoftwareHouse.CrossFire.Common.Interfaces;
using CalmeLio.Client.Digifort.ClientComponent.Action;

namespace CalmeLio.Client.Digifort.ClientComponent.ActionComponent
{
    public class ResetInput : ManualActionExecutor
    {
        static bool show = false;

        public ResetInput() :
            base("AcknowledgeVideoloss", null, new CalmeLio.Object.Digifort.Objects.ResetInput(), true)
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
                // The flag is static and nothing shown clears it, so after one read it stays true
                // for every instance.
                show = true;
                return show;
            }
        }


        protected override bool CanExecute()
        {
            return base.CanExecute();
        }

        public override object Execute(EventArgs args)
        {
            return base.Execute(args);
        }

    }

}

/*
 * Registers a client component for DigifortCamera objects whose default verb is the edit executor.
 * Each read of the edit or view property hands the framework a new DigifortCameraEditor or
 * DigiFortCameraViewer. The component names DigifortServer as the camera's server type, and it
 * adds a DigifortResetInput executor, keyed by its full type name, after the base executors.
 */
using System;

using SoftwareHouse.CrossFire.Client.VideoClientComponents;
using System.Windows.Forms;
using SoftwareHouse.CrossFire.Common.VideoObjects;
using SoftwareHouse.CrossFire.Client.Core;
using Digifort.Client;
using CalmeLio.Object.Digifort.Objects;
using CalmeLio.Client.Digifort.ClientComponent;
using CalmeLio.Client.Digifort.ClientComponent.ActionComponent;

using SoftwareHouse.CrossFire.Common.Core;
using SoftwareHouse.CrossFire.Common.Interfaces;


namespace CalmeLio.Client.Digifort.ClientComponent
{
    [ClientComponentAttribute(typeof(DigifortCamera), DefaultVerb = "SoftwareHouse.CrossFire.Client.ClientComponentsFramework.EditExecutor")]
    public sealed class DigifortCameraClientComponent : VideoCameraClientComponentBase
    {

        public DigifortCameraClientComponent()
        {
        }

        [ClientComponentEditUI]
        public Control ClientComponentEditUI
        {
            get
            {
                // Each read builds a new control, so two reads give two separate editors.
                return new DigifortCameraEditor();
            }
        }


        [ClientComponentViewUI]
        public Control ClientComponentViewUI
        {
            get
            {
                return new DigiFortCameraViewer();
            }
        }

        public override Type ServerType
        {
            get
            {
                return typeof(DigifortServer);
            }
        }

        public override void RegisterExecutors()
        {
            base.RegisterExecutors();
            // The base executors are registered first, then the reset executor under its full type
            // name.
            Executors.Add(typeof(DigifortResetInput).FullName, new DigifortResetInput());
        }


    }
}

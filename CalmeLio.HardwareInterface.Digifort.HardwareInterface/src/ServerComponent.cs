using System.Diagnostics;
using SoftwareHouse.CrossFire.Common.Core;
using CalmeLio.HardwareInterface.Digifort.HardwareInterface.Communication;

namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface
{
    /// <summary>
    /// The driver's entry point, run by the Windows service: Connect loads the servers, then the
    /// cameras, then starts communication; Shutdown undoes it in reverse order.
    /// </summary>
    public class ServerComponent
    {
        /// <summary>
        /// A static field, so the service finds it by reflection and sets its level from the
        /// host's trace-level updates.
        /// </summary>
        public static TraceSwitch DigifortTraceSwitch = new TraceSwitch("DigifortTraceSwitch", "Digifort driver trace switch");

        public static ErrorLogger ErrorHandler = new ErrorLogger();

        public void Connect()
        {
            DigifortServerObject.Initialize();
            DigifortCameraObject.Initialize();
            CommunicationManager.Initialize();
        }

        public void Shutdown()
        {
            CommunicationManager.UnInitialize();
            DigifortCameraObject.UnInitialize();
            DigifortServerObject.UnInitialize();
        }
    }
}

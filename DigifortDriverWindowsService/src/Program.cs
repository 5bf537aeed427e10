using System.ServiceProcess;
using System.Security.Principal;

namespace DigifortDriverWindowsService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]{new WindowsService()};
            // Run blocks this thread until the service control manager stops the service.
            ServiceBase.Run(ServicesToRun);
        }
    }
}

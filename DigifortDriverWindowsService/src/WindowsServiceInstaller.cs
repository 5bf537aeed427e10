using System.Configuration.Install;
using System.ServiceProcess;

namespace DigifortDriverWindowsService
{
    /// <summary>
    /// service class
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public partial class WindowsServiceInstaller : Installer
    {
        /// <summary>
        /// Constructor of service class
        /// </summary>
        public WindowsServiceInstaller()
        {
            // The designer registers LocalSystem and automatic start; ServiceName must equal
            // WindowsService's ServiceName.
            InitializeComponent();
        }
    }
}

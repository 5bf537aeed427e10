using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;

namespace CalmeLio.HardwareInterface.Digifort.HardwareInterface.Journal
{
    /// <summary>
    /// The host connection on which the journal creates its journal object.
    /// </summary>
    public static class DigifortCommunicationManager
    {
        public static ClientServerConnection DataServiceConnection
        {
            get { return ClientServerConnection.Instance; }
        }
    }

    /// <summary>
    /// Camera state codes for DigifortJournalLog.JournalObjectStateChangedCamera; no code is
    /// journalled through it yet.
    /// </summary>
    public enum DigifortCameraLog
    {
    }
}

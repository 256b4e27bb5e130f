using System.Windows;
using ElreRo.Common.Comunication;
using ElreRo.Comunication;
using ElreRo.Windows;

namespace ElreRo.Controllers
{
    /// <summary>
    /// The main window's controller. Restarting and Stopping mark a stop on purpose, so the
    /// window does not treat the service going away as a failure.
    /// </summary>
    internal class MainWinControler
    {
        public bool Restarting { get; set; }
        public bool Stopping { get; set; }

        /// <summary>
        /// Made by the window it serves, which it keeps nothing of yet.
        /// </summary>
        public MainWinControler(MainWindow mainWindow)
        {
        }

        /// <summary>
        /// Shuts the application down (on the UI thread).
        /// </summary>
        public void Stop()
        {
            Stopping = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Asks the service to restart the computer.
        /// </summary>
        public void RestartPC()
        {
            Restarting = true;
            GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.Hub,
                Type = MessageType.RESTART_PC
            });
        }
    }
}

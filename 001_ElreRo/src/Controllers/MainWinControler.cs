using System.Linq;
using System.Windows;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Comunication;
using ElreRo.Language;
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
        /// Made by the window it serves: joins the service's health and the block reports to the
        /// window, then starts the controllers.
        /// </summary>
        public MainWinControler(MainWindow mainWindow)
        {
            HubControler.ServiceStopedReceived += (s, e) => mainWindow.ServiceHealth_Stopped();
            HubControler.ServiceStartedReceived += (s, e) => mainWindow.ServiceHealth_Started();
            HubControler.STOPALLReceived += (s, e) => mainWindow.Dispatcher.InvokeAsync(() => mainWindow.Stop());
            // The messages are made at once: the controllers' fields hold only the latest block.
            RealTimeControler.ArwBlockedReceived += (s, e) => Open(mainWindow, new NotificationMsg
            {
                NotificationStatus = NotificationStatus.ArwBlocked,
                ExtraProps = { { Resources.Process, RealTimeControler.ArwBlocked.AppPath }, { Resources.File, RealTimeControler.ArwBlocked.FilePath } }
            });
            WebControler.InfectionReceived += (s, e) => Open(mainWindow, new NotificationMsg
            {
                NotificationStatus = NotificationStatus.WebBlocked,
                ExtraProps =
                {
                    { Resources.Location, WebControler.WebBlocked.Url },
                    { Resources.Type, string.Join(", ", WebControler.WebBlocked.Type?.Select(t => t.Translate()) ?? Enumerable.Empty<string>()) },
                    { Resources.Process, WebControler.WebBlocked.ProcessName }
                }
            });
            StartControlers();
        }

        private static void Open(MainWindow mainWindow, NotificationMsg message) =>
            mainWindow.Dispatcher.InvokeAsync(() => NotificationWindowPool.Instance.Open(message));

        /// <summary>
        /// Connects to the service and creates every controller, whose constructors send the first
        /// requests and start the polls.
        /// </summary>
        public static void StartControlers()
        {
            IControler[] controlers =
            {
                HubControler.Instance, DataBaseControler.Instance, OndemandControler.Instance, UpdateControler.Instance,
                QuarantineControler.Instance, WhitelistControler.Instance, BigFilesControler.Instance, DuplicatesControler.Instance,
                RealTimeControler.Instance, WebControler.Instance, RemovableDiskControler.Instance, AppUpdateControler.Instance,
            };
            // Started after the controllers exist, so no reply can make a second one.
            GUIServiceClient.Start();
        }

        /// <summary>
        /// Tells the service the window is leaving and shuts the application down (on the UI
        /// thread).
        /// </summary>
        public void Stop()
        {
            Stopping = true;
            HubControler.UiStopping();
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

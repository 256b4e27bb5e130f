/*
 * Keeps a background connection to the service and moves envelopes both ways. SendEnvelope
 * serializes an envelope into a queue under _sendLock and writes whatever the current writer can
 * take. The Run thread connects, installs a writer, flushes the backlog, then reads one JSON line
 * at a time and hands each envelope to the controller chosen by its sender. When the link drops,
 * the writer is cleared so new envelopes queue again, controllers get a ServiceStopped envelope,
 * and the thread retries; a later reconnect announces ServiceStarted to them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Extensions;
using ElreRo.Controllers;

namespace ElreRo.Comunication
{
    /// <summary>
    /// The GUI's link to the background service: a TCP connection to Constants.ServiceAddress
    /// carrying one JSON envelope a line each way. Envelopes sent while the service is away wait
    /// and go out once it is back; each envelope received goes to the controller of its sender.
    /// </summary>
    public static class GUIServiceClient
    {
        /// <summary>
        /// Guards _pending and _writer and makes Start's check-and-create atomic; Flush must only
        /// run while it is held, as both its callers do.
        /// </summary>
        private static readonly object _sendLock = new object();
        private static readonly Queue<string> _pending = new Queue<string>();
        private static StreamWriter _writer;
        private static Thread _thread;

        /// <summary>
        /// True from a successful connect until that connection ends; only the Run thread changes
        /// it.
        /// </summary>
        public static bool Ready { get; private set; }

        /// <summary>
        /// Starts connecting in the background; it keeps trying while the service is down.
        /// </summary>
        public static void Start()
        {
            // A second call finds the thread already created and returns, so only one connection
            // loop ever runs; being a background thread, it does not keep the process alive.
            lock (_sendLock)
            {
                if (_thread != null)
                {
                    return;
                }
                _thread = new Thread(Run) { IsBackground = true, Name = "GUIServiceClient" };
                _thread.Start();
            }
        }

        public static void SendEnvelope(Envelope envelope)
        {
            lock (_sendLock)
            {
                // Serialized at once and always queued first, so envelopes leave in call order
                // whether or not a writer exists; with none, they wait for Run's next Flush.
                _pending.Enqueue(envelope.JsonSerialize());
                Flush();
            }
        }

        private static void Flush()
        {
            TryCatch.Exec(() =>
            {
                while (_writer != null && _pending.Count > 0)
                {
                    // Peek before Dequeue: if WriteLine throws, the envelope stays at the head of
                    // the queue and the writer is dropped, so it goes out on the next connection
                    // instead of being lost.
                    _writer.WriteLine(_pending.Peek());
                    _pending.Dequeue();
                }
            }, ex => _writer = null);
        }

        private static void Run()
        {
            var wasConnected = false;
            while (true)
            {
                try
                {
                    var address = Constants.ServiceAddress.Split(':');
                    using (var client = new TcpClient(address[0], int.Parse(address[1])))
                    using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                    {
                        lock (_sendLock)
                        {
                            // No byte-order mark and "\n" line endings, so each envelope is
                            // exactly one line for the reader at the other end. Set under the lock
                            // so a concurrent SendEnvelope sees either no writer or one whose
                            // backlog has already been flushed.
                            _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                            Flush();
                        }
                        Ready = true;
                        // Only from the second connection on: the first connect is the normal
                        // start, a later one means the service came back after a ServiceStopped
                        // was dispatched.
                        if (wasConnected)
                        {
                            Dispatch(Envelope.ServiceStarted());
                        }
                        wasConnected = true;

                        string line;
                        // ReadLine gives null when the service closes the connection, and an
                        // exception leaves through the catch below; either way control reaches the
                        // cleanup after it.
                        while ((line = reader.ReadLine()) != null)
                        {
                            Dispatch(line.JsonDeserialize<Envelope>());
                        }
                    }
                }
                catch (Exception)
                {
                    // The service is not there (yet): try again below.
                }

                // Cleared before the stop is reported, so envelopes sent from here on queue up
                // instead of going to the dead stream.
                lock (_sendLock)
                {
                    _writer = null;
                }
                // Only a connection that was up and went away means the service stopped.
                if (Ready)
                {
                    Ready = false;
                    Dispatch(Envelope.ServiceStopped());
                }
                // Retries once a second, both after a failed connect and after a lost connection.
                Thread.Sleep(1000);
            }
        }

        private static void Dispatch(Envelope envelope)
        {
            // Stations that ControlerOf does not map give null, and the envelope is dropped. This
            // runs on the Run thread, not the UI thread.
            TryCatch.Exec(() => ControlerOf(envelope.Sender)?.ReceivedEnvelope(envelope));
        }

        private static IControler ControlerOf(Station sender)
        {
            switch (sender)
            {
                case Station.Hub: return HubControler.Instance;
                case Station.Database: return DataBaseControler.Instance;
                case Station.OnDemand: return OndemandControler.Instance;
                case Station.Update: return UpdateControler.Instance;
                case Station.Quarantine: return QuarantineControler.Instance;
                case Station.WhiteList: return WhitelistControler.Instance;
                case Station.BigFilesFinder: return BigFilesControler.Instance;
                case Station.DuplicateFinder: return DuplicatesControler.Instance;
                case Station.RealTime: return RealTimeControler.Instance;
                case Station.Web: return WebControler.Instance;
                case Station.RemovableDisk: return RemovableDiskControler.Instance;
                case Station.AppUpdate: return AppUpdateControler.Instance;
                default: return null;
            }
        }
    }
}

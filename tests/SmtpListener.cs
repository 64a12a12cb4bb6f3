/*
 * Runs a minimal SMTP exchange on one background thread so a test can see the mail the program
 * sends. The constructor starts listening on a free loopback port and then starts the thread.
 * Serve accepts a single connection, gives a success reply to every command, appends the DATA
 * lines to Data and sets Received, on which the test waits. Dispose stops the listener, which also
 * ends a thread still waiting to accept.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FlashMonitor.Tests
{
    /// <summary>
    /// A one-message SMTP server on 127.0.0.1 for the alert test: it takes one mail and keeps it.
    /// </summary>
    sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the chosen one, which is valid once
        /// Start has run in the constructor.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Thread thread;
        public readonly StringBuilder Data = new StringBuilder();
        public readonly ManualResetEvent Received = new ManualResetEvent(false);

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public SmtpListener()
        {
            listener.Start();
            // As a background thread, it does not keep the test process alive if no mail arrives.
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        void Serve()
        {
            TcpClient accepted;
            try
            {
                accepted = listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                // Stopping the listener makes the blocking accept throw SocketException.
                return; // stopped with no mail sent
            }
            using (TcpClient client = accepted)
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                // Reads on the connection give up after 20 seconds without data.
                client.ReceiveTimeout = 20000;
                writer.WriteLine("220 localhost");
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        // Body lines are joined with \n up to the lone dot, so the first \n\n in
                        // Data separates the headers from the body.
                        for (string text = reader.ReadLine(); text != null && text != "."; text = reader.ReadLine())
                            Data.Append(text).Append('\n');
                        writer.WriteLine("250 queued");
                        Received.Set();
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}

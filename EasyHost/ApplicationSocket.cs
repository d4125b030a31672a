/*
 * Runs a TCP listener on a background thread that accepts one client at a time. It splits what
 * that client sends into CR LF-ended lines and raises PacketReceived for each, with ClientArrival
 * and ClientLeave marking the start and end of every connection by the socket's Index. Callers
 * hook the events and then call start, which binds the port and launches the accept loop. Send
 * writes one reply line to a socket, normally theSocket, which the loop replaces with each new
 * connection and closes when that connection ends. Connected and theSocket are written by the loop
 * thread and read by whoever sends replies.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AppSocketLibrary
{
    public delegate void PacketReceivedHandler(string packet);
    public delegate void ClientArrivalHandler(int index);
    public delegate void ClientLeaveHandler(int index);

    // -------------------------------------------------------
    // One TCP application socket: listens on a port of this machine and serves one client
    // at a time; a client that leaves frees the socket for the next one.
    // -------------------------------------------------------
    public class ApplicationSocket
    {
        public event PacketReceivedHandler PacketReceived;
        public event ClientArrivalHandler ClientArrival;
        public event ClientLeaveHandler ClientLeave;

        /// <summary>
        /// Handed to ClientArrival and ClientLeave; start sets it.
        /// </summary>
        public int Index = 0;
        public bool Connected = false;
        public Socket theSocket = null;

        private TcpListener listener;

        public void start(int port, int index)
        {
            Index = index;
            // Binds on every local IPv4 interface; Start throws if the port is already in use,
            // before any thread is created.
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();

            Thread serverThread = new Thread(Serve_Clients);
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        public void Send(Socket handler, string data)
        {
            try
            {
                // The CR LF turns each reply into one line, the same framing the receive loop
                // expects, and Encoding.Default is used in both directions.
                handler.Send(Encoding.Default.GetBytes(data + "\r\n"));
            }
            catch (Exception)
            {
                // the client left meanwhile: Serve_Clients frees the socket
            }
        }

        private void Serve_Clients()
        {
            // A line longer than 4096 bytes arrives over several reads and is joined in pending.
            byte[] buffer = new byte[4096];

            while (true)
            {
                // Blocks until a client connects; the next client is accepted only after this
                // connection's loop ends.
                theSocket = listener.AcceptSocket();
                Connected = true;
                if (ClientArrival != null) ClientArrival(Index);

                // every CR LF-ended line received is handed on as one packet
                string pending = "";
                int read;
                try
                {
                    // Receive returns 0 when the client closes its end, which ends the connection
                    // the same way a SocketException does.
                    while ((read = theSocket.Receive(buffer)) > 0)
                    {
                        pending += Encoding.Default.GetString(buffer, 0, read);
                        int end;
                        while ((end = pending.IndexOf("\r\n")) >= 0)
                        {
                            // The packet keeps its CR LF: pending "A\r\nB" yields packet "A\r\n"
                            // and leaves "B" waiting for the next read.
                            string packet = pending.Substring(0, end + 2);
                            pending = pending.Substring(end + 2);
                            if (PacketReceived != null) PacketReceived(packet);
                        }
                    }
                }
                catch (SocketException)
                {
                }

                Connected = false;
                theSocket.Close();
                if (ClientLeave != null) ClientLeave(Index);
            }
        }
    }
}

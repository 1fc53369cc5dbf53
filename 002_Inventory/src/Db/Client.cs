using System;
using System.Net.Sockets;
using System.Text;

namespace Inventory.Db
{
    public class Client
    {
        private Socket socket;
        private readonly string ip;
        private readonly int port;

        public Client(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        /// <summary>
        /// Four-second timeouts make a silent server fail a send or receive instead of blocking the
        /// worker thread.
        /// </summary>
        void SocketInit()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.SendTimeout = 4000;
            socket.ReceiveTimeout = 4000;
        }

        public bool Connect()
        {
            try
            {
                if (socket != null) Disconnect();
                SocketInit();
                socket.Connect(ip, port);
                return true;
            }
            catch { return false; }
        }

        public bool SendCommand(ICommand command)
        {
            string response = string.Empty;
            var request = command.CreateRequest();
            request += '\r'; //В каждом сообщении в конце добавляем возврат каретки (hex 0D)
            var buffer = App.Config.Enc.GetBytes(request);

            // A local copy is used so a concurrent Disconnect that nulls the field cannot swap the
            // socket between the check and the lock.
            var currentSocket = socket;
            if (currentSocket == null) return command.ParseResponse(response);

            lock (currentSocket)
            {
                try
                {
                    currentSocket.Send(buffer);
                    buffer = new byte[2000];
                    // Only one Receive is done into 2000 bytes, so a longer or split answer is cut
                    // off and then fails the checksum check.
                    currentSocket.Receive(buffer);
                    response = App.Config.Enc.GetString(buffer).TrimEnd('\0', '\r', '\n');
                }
                catch { currentSocket.Close(); }
            }
            // On any socket failure the response stays empty, and ParseResponse rejects it through
            // its length check. The socket is closed, so that an answer coming after the timeout is
            // not read as the answer to the next command.
            return command.ParseResponse(response);
        }

        public void Disconnect()
        {
            try
            {
                if (socket == null) return;
                socket.Close();
                socket = null;
            }
            catch { }
        }

        public bool IsConnected
        {
            get
            {
                return socket != null && socket.Connected;
            }
        }
    }
}

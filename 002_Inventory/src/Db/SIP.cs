/*
 * Implements the database interface over a Client socket. Connect closes any old socket, opens a
 * new one, sends a status request and, if login is enabled, a login request; it succeeds only if
 * each step passes. GetDocInfo and GetDocState both send a BookInfo request for an id and turn its
 * fields into a BookData or a state code.
 */
namespace Inventory.Db
{
    public class SIP : IDataBase
    {
        private readonly string ip;
        private readonly int port;
        private readonly string login;
        private readonly string password;
        private readonly string dbName;
        private Client client;
        private readonly bool isLoginNeed = false;

        public SIP(string ip, int port, string login, string password, string dbName,bool isUseLogin)
        {
            this.ip = ip;
            isLoginNeed = isUseLogin;
            this.port = port;
            this.login = login;
            this.password = password;
            this.dbName = dbName;
            client = new Client(this.ip,this.port);
            
        }

        public bool IsConnected
        {
            get { 
                return client.IsConnected; 
            }
        }

        public BookData GetDocInfo(string docID)
        {
            BookData bookData =null;
            var bookInfo = new BookInfo(docID);
            bool isBookInfoSendOk = client.SendCommand(bookInfo);
            if (isBookInfoSendOk)
            {
                bookData = new BookData { Name = bookInfo.BookName, Place = bookInfo.BookPlace };
                // A successful answer with an empty book name counts as not found and returns
                // null, the same as a failed request.
                if (bookData.Name == string.Empty)
                {
                    return null;
                }
            }
            return bookData;
        }

        public string GetDocState(string docID)
        {
            var bookInfo = new BookInfo(docID);
                
            bool isBookInfoSendOk = client.SendCommand(bookInfo);
            if (isBookInfoSendOk)
            {
                // State 3 maps to '03', and every other parsed state, including -1, maps to '04';
                // a failed request gives '-1'.
                return bookInfo.State == 3? "03" : "04" ;
            }
            return "-1";
        }

        public bool Disconnect()
        {
            try
            {
                client.Disconnect();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Connect()
        {
            Disconnect();
            if (client.Connect())
            {
                // The status query runs on the new socket, so a server that answers but is not
                // online makes Connect fail.
                if (IsDbOk)
                {
                    if (isLoginNeed)
                    {
                        var login = new Login(this.login, password);
                        // Both the send and the server's acceptance must succeed.
                        return client.SendCommand(login) && login.IsLoginOk;
                    }
                    return true;
                }
            }
            return false;
        }

        public bool IsDbOk
        {
            get {
                if (!client.IsConnected) return false;
                var status = new SCStatus();
                bool isStatusSendOk = false;

                isStatusSendOk = client.SendCommand(status);
                return isStatusSendOk && status.IsOnline;
            }
        }
    }
}

/*
 * Builds a login request with the login, the password and the configured location code, and
 * records whether the server accepted it. SIP.Connect sends it only when login is enabled, after
 * the status check.
 */
namespace Inventory.Db
{

    class Login : ICommand
    {
        private const string RequestId = "93";
        private const string AnswerId = "94";

        private readonly string login;
        private readonly string password;
        public bool IsLoginOk = false;

        public Login(string login, string password)
        {
            this.login = login;
            this.password = password;
        }

        public string CreateRequest()
        {
            var result = RequestId + "00" + "CN" + login + "|CO" + password + "|CP" + App.Config.DbSettings.LocationCode + "|AY" + SequenceNumber.SeqNumber;
            return CheckSum.CheckSumAdd(result);
        }

        public bool ParseResponse(string response)
        {
            if (response.Length < 11 || (response.Substring(0, 2) != AnswerId) || !CheckSum.IsCheckSumCorrect(response)) return false;
            // The third character of the answer is the accept flag; '1' means accepted, and
            // anything else leaves IsLoginOk false.
            IsLoginOk = response[2] == '1';
            return true;
        }
    }
}

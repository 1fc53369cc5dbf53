/*
 * Asks the server for its status and sets IsOnline when the third character of the answer is 'Y';
 * SIP.IsDbOk uses IsOnline to decide whether the connection is usable.
 */
namespace Inventory.Db
{
    internal class SCStatus : ICommand
    {

        private const string RequestId = "99";
        private const string AnswerId = "98";

        public bool IsOnline;
        public string CreateRequest()
        {
            var result = RequestId + "01" + "002.00" + "AY" + SequenceNumber.SeqNumber;
            return CheckSum.CheckSumAdd(result);
        }

        public bool ParseResponse(string response)
        {
            if (response.Length < 11 || (response.Substring(0, 2) != AnswerId) || !CheckSum.IsCheckSumCorrect(response)) return false;
            IsOnline = response[2] == 'Y';
            return true;
        }
    }
}

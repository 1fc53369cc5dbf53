/*
 * Builds one book lookup request for an id and reads the answer into public fields, which the
 * caller checks after Client.SendCommand returns. CreateRequest adds a timestamp, a rolling
 * sequence digit and a checksum. ParseResponse fills the fields from tagged parts of the answer,
 * and a field that is missing keeps its initial value.
 */
using System;

namespace Inventory.Db
{

    class BookInfo : ICommand
    {
        private const string RequestId = "17";
        private const string AnswerId = "18";

        private readonly string bookId;
        // Результаты запроса
        public string BookName = "";
        public string InvNumber = "";
        public string Shifr = "";
        public string BookPlace = "";
        public int State = -1;
        public string BookType = "";
        public DateTime DueDate = Convert.ToDateTime("01.01.1990");
        public string Owner = "";
        public BookInfo(string bookId)
        {
            this.bookId = bookId;
        }

        public string CreateRequest()
        {
            var result = RequestId + DateConverter.DateToSipFormat(DateTime.Now) + "AO" + "|AB" + bookId + "|AC|AY" + SequenceNumber.SeqNumber;
            return CheckSum.CheckSumAdd(result);
        }

        public bool ParseResponse(string response)
        {
            // The answer is rejected before any field is read if it is under 11 characters, does
            // not start with the answer id, or fails the checksum check, so every field keeps its
            // default.
            if (response.Length < 11 || (response.Substring(0, 2) != AnswerId) || !CheckSum.IsCheckSumCorrect(response)) return false;
            // Result of request
            BookName = StringParser.GetField(response, "AJ", 0);

            Owner = StringParser.GetField(response, "BG", 0);
            var itemProperties = StringParser.GetField(response, "CH", 0);
            // The CH value is split on the literal ':: ', so 'A:: B:: C' gives Shifr A, InvNumber
            // B and BookType C.
            var parts = itemProperties.Split(new[] { ":: " }, StringSplitOptions.None);
            if (parts.Length >= 1) Shifr = parts[0];
            if (parts.Length >= 2) InvNumber = parts[1];
            if (parts.Length >= 3) BookType = parts[2];

            BookPlace = StringParser.GetField(response, "AQ", 0);
            // State comes from the two characters right after the answer id, so an answer
            // beginning '1803' gives 3, and non-numeric text gives -1.
            if (!int.TryParse(response.Substring(2, 2), out State))
                State = -1;
            var dueDateString = StringParser.GetField(response, "AH", 0);
            // The yyyyMMdd fallback runs only when general parsing fails and the text is exactly 8
            // characters long; otherwise an unparsable date keeps the default.
            DateTime dueDate;
            if (DateTime.TryParse(dueDateString, out dueDate)) DueDate = dueDate;
            else if (dueDateString.Length == 8)
            {
                try
                {
                    DueDate = DateTime.ParseExact(dueDateString, "yyyyMMdd", null);
                }
                catch { }
            }

            return true;
        }

    }
}

namespace Inventory.Db
{

    public static class CheckSum
    {
        //подсчет контрольной суммы для запроса к  СЦБ-сервер
        public static string CheckSumAdd(string request)
        {
            //Блок суммирования
            int sum = 0;
            // The AZ marker is counted in the sum, so the receiver must also include it, as
            // IsCheckSumCorrect does.
            request += "AZ";
            byte[] buffer = App.Config.Enc.GetBytes(request);

            for (int i = 0; i < buffer.Length; i++)
                sum += buffer[i];
            // This is the two's complement of the byte sum; e.g. a sum of 0x1234 gives 0xEDCC. A
            // sum of 0 gives 0x10000, and only the last four hex digits are kept.
            sum = 65535 - sum + 1;

            //Блок преобразования к 16-ой системе
            string checksum = sum.ToString("X4");
            checksum = checksum.Substring(checksum.Length - 4, 4); //Отщепляем лишние символы слева
            return (request + checksum); //Возвращаем результат - сообщение в формате ASCII, дополненное AZ + чексумма
        }

        public static bool IsCheckSumCorrect(string response)
        {
            //Блок суммирования
            try
            {
                // The first "AZ" in the text is taken as the marker, so an earlier "AZ" inside a
                // field shifts where the checksum is read.
                var markerIndex = response.IndexOf("AZ");
                if (markerIndex < 0) return false;

                int sum = 0;
                var checkString = response.Substring(markerIndex + 2, 4);
                var body = response.Substring(0, markerIndex + 2);
                byte[] buffer = App.Config.Enc.GetBytes(body);

                for (int i = 0; i < buffer.Length; i++)
                    sum += buffer[i];
                sum = 65535 - sum + 1;

                //Блок преобразования к 16-ой системе
                string checksum = sum.ToString("X4");
                if (checksum.Length > 4)
                    checksum = checksum.Substring(checksum.Length - 4, 4); //Отщепляем лишние символы слева
                return checksum == checkString;
            }
            catch { return false; }
        }
    }

}

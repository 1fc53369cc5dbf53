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
            string buffer3 = sum.ToString("X4");
            buffer3 = buffer3.Substring(buffer3.Length - 4, 4); //Отщепляем лишние символы слева
            return (request + buffer3); //Возвращаем результат - сообщение в формате ASCII, дополненное AZ + чексумма
        }

        public static bool IsCheckSumCorrect(string response)
        {
            //Блок суммирования
            try
            {
                // The first "AZ" in the text is taken as the marker, so an earlier "AZ" inside a
                // field shifts where the checksum is read.
                var dollarIndex = response.IndexOf("AZ");
                if (dollarIndex < 0) return false;

                int sum = 0;
                var checkString = response.Substring(dollarIndex + 2, 4);
                var body = response.Substring(0, dollarIndex + 2);
                byte[] buffer = App.Config.Enc.GetBytes(body);

                for (int i = 0; i < buffer.Length; i++)
                    sum += buffer[i];
                sum = 65535 - sum + 1;

                //Блок преобразования к 16-ой системе
                string buffer3 = sum.ToString("X4");
                if (buffer3.Length > 4)
                    buffer3 = buffer3.Substring(buffer3.Length - 4, 4); //Отщепляем лишние символы слева
                return buffer3 == checkString;
            }
            catch { return false; }
        }
    }

}

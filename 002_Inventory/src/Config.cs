using System.Collections.Generic;
using System.Text;
using Inventory.Settings;

namespace Inventory
{
    /// <summary>
    /// The program's settings. LoadValues reads each of them from settings.xml and GetValuesToSave
    /// gives them back under the same keys, so a value saved is the value loaded next time.
    /// </summary>
    public class Config
    {
        public DbSettings DbSettings { get; set; } = new DbSettings();
        /// <summary>
        /// Text encoding of the SIP2 messages, kept in the file by its code page.
        /// </summary>
        public Encoding Enc { get; set; } = Encoding.Default;
        public DmMode DmMode { get; set; } = DmMode.Sn;
        public bool CheckDm { get; set; }
        public bool CheckEas { get; set; }
        public bool ReadEas { get; set; }
        public bool CheckPlaces { get; set; }
        public bool IsOnlineMode { get; set; }
        public string Delimiter { get; set; } = ";";
        public bool PlaySound { get; set; }
        public bool WriteDm { get; set; }
        public DmData DmToWrite { get; set; } = new DmData();
        public bool IsLanrovoReader { get; set; }
        public bool ReadAfi { get; set; }
        /// <summary>
        /// Address of the network reader.
        /// </summary>
        public string Ip { get; set; } = "127.0.0.1";
        public byte AfiOnValue { get; set; } = 0x00;
        public byte AfiOffValue { get; set; } = 0x00;
        public bool OneOpenMode { get; set; }

        public void LoadValues(SettingsHolder holder)
        {
            DbSettings.Ip = holder.Get("DbIp", DbSettings.Ip);
            DbSettings.Port = holder.Get("DbPort", DbSettings.Port);
            DbSettings.Login = holder.Get("DbLogin", DbSettings.Login);
            DbSettings.Password = holder.Get("DbPassword", DbSettings.Password);
            DbSettings.DbName = holder.Get("DbName", DbSettings.DbName);
            DbSettings.IsUseLogin = holder.Get("DbIsUseLogin", DbSettings.IsUseLogin);
            DbSettings.LocationCode = holder.Get("DbLocationCode", DbSettings.LocationCode);
            Enc = Encoding.GetEncoding(holder.Get("Enc", Enc.CodePage));
            DmMode = holder.Get("DmMode", DmMode);
            CheckDm = holder.Get("CheckDm", CheckDm);
            CheckEas = holder.Get("CheckEas", CheckEas);
            ReadEas = holder.Get("ReadEas", ReadEas);
            CheckPlaces = holder.Get("CheckPlaces", CheckPlaces);
            IsOnlineMode = holder.Get("IsOnlineMode", IsOnlineMode);
            Delimiter = holder.Get("Delimiter", Delimiter);
            PlaySound = holder.Get("PlaySound", PlaySound);
            WriteDm = holder.Get("WriteDm", WriteDm);
            DmToWrite.ChangeTypeUsage = holder.Get("DmChangeTypeUsage", DmToWrite.ChangeTypeUsage);
            DmToWrite.TypeUsage = holder.Get("DmTypeUsage", DmToWrite.TypeUsage);
            DmToWrite.ChangeCountry = holder.Get("DmChangeCountry", DmToWrite.ChangeCountry);
            DmToWrite.Country = holder.Get("DmCountry", DmToWrite.Country);
            DmToWrite.ChangeIsil = holder.Get("DmChangeIsil", DmToWrite.ChangeIsil);
            DmToWrite.Isil = holder.Get("DmIsil", DmToWrite.Isil);
            IsLanrovoReader = holder.Get("IsLanrovoReader", IsLanrovoReader);
            ReadAfi = holder.Get("ReadAfi", ReadAfi);
            Ip = holder.Get("Ip", Ip);
            AfiOnValue = holder.Get("AfiOnValue", AfiOnValue);
            AfiOffValue = holder.Get("AfiOffValue", AfiOffValue);
            OneOpenMode = holder.Get("OneOpenMode", OneOpenMode);
        }

        public Dictionary<string, string> GetValuesToSave()
        {
            return new Dictionary<string, string>
            {
                { "DbIp", DbSettings.Ip },
                { "DbPort", DbSettings.Port.ToString() },
                { "DbLogin", DbSettings.Login },
                { "DbPassword", DbSettings.Password },
                { "DbName", DbSettings.DbName },
                { "DbIsUseLogin", DbSettings.IsUseLogin.ToString() },
                { "DbLocationCode", DbSettings.LocationCode },
                { "Enc", Enc.CodePage.ToString() },
                { "DmMode", DmMode.ToString() },
                { "CheckDm", CheckDm.ToString() },
                { "CheckEas", CheckEas.ToString() },
                { "ReadEas", ReadEas.ToString() },
                { "CheckPlaces", CheckPlaces.ToString() },
                { "IsOnlineMode", IsOnlineMode.ToString() },
                { "Delimiter", Delimiter },
                { "PlaySound", PlaySound.ToString() },
                { "WriteDm", WriteDm.ToString() },
                { "DmChangeTypeUsage", DmToWrite.ChangeTypeUsage.ToString() },
                { "DmTypeUsage", DmToWrite.TypeUsage.ToString() },
                { "DmChangeCountry", DmToWrite.ChangeCountry.ToString() },
                { "DmCountry", DmToWrite.Country },
                { "DmChangeIsil", DmToWrite.ChangeIsil.ToString() },
                { "DmIsil", DmToWrite.Isil },
                { "IsLanrovoReader", IsLanrovoReader.ToString() },
                { "ReadAfi", ReadAfi.ToString() },
                { "Ip", Ip },
                { "AfiOnValue", AfiOnValue.ToString() },
                { "AfiOffValue", AfiOffValue.ToString() },
                { "OneOpenMode", OneOpenMode.ToString() }
            };
        }
    }

    /// <summary>
    /// Connection to the library's SIP2 server.
    /// </summary>
    public class DbSettings
    {
        public string Ip { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 6001;
        public string Login { get; set; } = "";
        public string Password { get; set; } = "";
        public string DbName { get; set; } = "";
        public bool IsUseLogin { get; set; }
        public string LocationCode { get; set; } = "";
    }

    /// <summary>
    /// The data model fields to write while reading; each value is written only when its Change
    /// switch is on.
    /// </summary>
    public class DmData
    {
        public bool ChangeTypeUsage { get; set; }
        public TypeUsage TypeUsage { get; set; } = TypeUsage.Book;
        public bool ChangeCountry { get; set; }
        public string Country { get; set; } = "";
        public bool ChangeIsil { get; set; }
        public string Isil { get; set; } = "";
    }
}

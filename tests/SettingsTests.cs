/*
 * Loads and saves settings.xml through SettingsHolder, FileSettings and Config, joined as Load
 * joins them. Each test runs in a fresh temporary directory made the current directory, because
 * FileSettings and IniFile are given relative paths. The tests cover a hand-written file, a save
 * followed by a load, fallback to defaults for bad or missing values, a double written under a
 * comma-decimal culture, and IniFile's section lookup. Test parallelization is switched off for
 * the assembly, because these tests change the current directory and culture, and RPan's reader is
 * static.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Inventory;
using Inventory.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// settings.xml through SettingsHolder, FileSettings and Config, as App and MainWindow join them,
    /// in a temporary working directory.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingsTests()
        {
            Directory.CreateDirectory(directory);
            Environment.CurrentDirectory = directory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(directory, true);
        }

        private static Config Load()
        {
            var config = new Config();
            // The message callback of SettingsHolder is discarded; only the values loaded into
            // Config are checked.
            config.LoadValues(new SettingsHolder(msg => { }, new FileSettings("settings.xml")));
            return config;
        }

        [Fact]
        public void WrittenFileLoadsIntoConfig()
        {
            File.WriteAllText("settings.xml", "<SettingsData><DbIp>127.0.0.2</DbIp><DbPort>6010</DbPort><DmMode>FullDm</DmMode>" +
                "<CheckEas>True</CheckEas><Delimiter>|</Delimiter><AfiOnValue>7</AfiOnValue><DmTypeUsage>Deleted</DmTypeUsage>" +
                "<Enc>1200</Enc></SettingsData>");
            var config = Load();
            Assert.Equal("127.0.0.2", config.DbSettings.Ip);
            Assert.Equal(6010, config.DbSettings.Port);
            Assert.Equal(DmMode.FullDm, config.DmMode);
            Assert.True(config.CheckEas);
            Assert.Equal("|", config.Delimiter);
            Assert.Equal(7, config.AfiOnValue);
            Assert.Equal(TypeUsage.Deleted, config.DmToWrite.TypeUsage);
            // Code page 1200 is UTF-16 little-endian, which .NET exposes as Encoding.Unicode.
            Assert.Equal(Encoding.Unicode, config.Enc);
        }

        [Fact]
        public void SavedValuesLoadBackEqual()
        {
            var config = new Config { DmMode = DmMode.SpecDm, IsOnlineMode = true, OneOpenMode = true, Ip = "127.0.0.3", AfiOffValue = 200, Enc = Encoding.UTF8 };
            config.DbSettings.Login = "user";
            config.DbSettings.IsUseLogin = true;
            config.DmToWrite.ChangeIsil = true;
            config.DmToWrite.Isil = "RU-1";
            var holder = new SettingsHolder(msg => { }, new FileSettings("settings.xml"));
            holder.SaveSettingToFile(config.GetValuesToSave());

            var loaded = Load();
            // Comparing the whole set of saved values shows every saved field loads back
            // unchanged, not only the ones asserted below.
            Assert.Equal(config.GetValuesToSave(), loaded.GetValuesToSave());
            Assert.Equal(DmMode.SpecDm, loaded.DmMode);
            Assert.Equal("user", loaded.DbSettings.Login);
            Assert.Equal("RU-1", loaded.DmToWrite.Isil);
        }

        [Fact]
        public void MissingOrUnparsableValueFallsBackToDefault()
        {
            // Every value here fails to load: a non-numeric port, an unknown DmMode name, a bool
            // that is neither True nor False, and an AfiOnValue of 300.
            File.WriteAllText("settings.xml", "<SettingsData><DbPort>port</DbPort><DmMode>Other</DmMode><CheckDm>maybe</CheckDm>" +
                "<AfiOnValue>300</AfiOnValue></SettingsData>");
            var config = Load();
            var defaults = new Config();
            Assert.Equal(defaults.GetValuesToSave(), config.GetValuesToSave());
            // Ip is absent from the file, so it keeps its default.
            Assert.Equal("127.0.0.1", config.DbSettings.Ip);

            File.Delete("settings.xml");
            // A missing file also gives defaults, without an exception.
            Assert.Equal(defaults.GetValuesToSave(), Load().GetValuesToSave());
        }

        [Fact]
        public void DoubleDefaultLoadsBackUnderADecimalComma()
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            // The decimal comma and space grouping mean that text written for 0.5 under one
            // culture would not parse under another, unless the holder fixes a culture.
            culture.NumberFormat.NumberGroupSeparator = " ";
            var oldCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                var holder = new SettingsHolder(msg => { }, new FileSettings("settings.xml"));
                // With no file, Get returns the given default.
                Assert.Equal(0.5, holder.Get("Ratio", 0.5));
                holder.Update();
                // A fresh holder with a different default still reads 0.5, so Update wrote the
                // value in a form this culture loads back.
                Assert.Equal(0.5, new SettingsHolder(msg => { }, new FileSettings("settings.xml")).Get("Ratio", 0.0));
            }
            finally
            {
                // Restored so that later tests on this thread parse numbers as before.
                CultureInfo.CurrentCulture = oldCulture;
            }
        }

        [Fact]
        public void IniFileReadsKeyOfSection()
        {
            // The same key in section Other, with value 5, checks that the lookup keeps to the
            // named section.
            File.WriteAllText("config.ini", "[Other]\r\nCheckInverval=5\r\n[Reader]\r\nCheckInverval = 1500\r\n");
            var ini = new IniFile("config.ini");
            // The spaces around '=' are dropped, so the value comes back as 1500.
            Assert.Equal("1500", ini.Read("CheckInverval", "Reader"));
            Assert.Equal("", ini.Read("Missing", "Reader"));
            Assert.Equal("", ini.Read("CheckInverval", "Missing"));
            // A missing key, a missing section and a missing file all give an empty string rather
            // than an exception.
            Assert.Equal("", new IniFile("none.ini").Read("CheckInverval", "Reader"));
        }
    }
}

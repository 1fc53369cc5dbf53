using System.Windows;
using Inventory.Lanrovo;
using Inventory.Db;
using System.Collections.Concurrent;
using Inventory.Db.ThreadWorker;
using Inventory.Settings;
using AsyncData;

namespace Inventory
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static Config Config { get; set; } = new Config();
        public static IDataBase Database;
        public static Config TempConfig;
        /// <summary>
        /// Shared lock that keeps the EAS and DM workers from calling the reader driver at the same
        /// time.
        /// </summary>
        public static object readerLocker = new object();
        public static SettingsHolder Holder;
        public static IReader Reader;
        /// <summary>
        /// An empty value means no place is chosen, which turns off place-mismatch styling.
        /// </summary>
        public static string CurrentPlace = "";
        /// <summary>
        /// Written on the UI thread while the polling thread reads it.
        /// </summary>
        public static ConcurrentDictionary<string, string> SnDms = new ConcurrentDictionary<string, string>();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Log messages go to OnLog, which discards them.
            Holder = new SettingsHolder(OnLog, new FileSettings("settings.xml"));
            Config.LoadValues(Holder);

            // The reader type is chosen once at startup from the loaded settings.
            if (Config.IsLanrovoReader)
                Reader = new LanrovoReader(Config.Ip,
                                         Config.ReadAfi,
                                         Config.AfiOnValue,
                                         Config.AfiOffValue);
            else
                Reader = new AnyReader();
        }

        private void OnLog(string msg)
        {
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var ex = e.Exception;

            // Marking the exception handled keeps the application running after an error on the UI
            // thread; the error is shown.
            MessageBox.Show(ex.Message);
            e.Handled = true;
        }
    }
}

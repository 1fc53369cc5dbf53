/*
 * Settings window that fills its controls from App.Config when loaded. Save builds a completely
 * new Config from the controls and stores it in App.TempConfig, leaving App.Config untouched. It
 * then shows a notice that changes apply after restart and closes with DialogResult true. Settings
 * that have no control here are copied from App.Config so the new object keeps them. Cancel closes
 * without writing either config.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Inventory
{
    /// <summary>
    /// Interaction logic for SettingsWnd.xaml
    /// </summary>
    public partial class SettingsWnd
    {
        public SettingsWnd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No DialogResult is set, so a caller using ShowDialog gets false and App.TempConfig keeps
        /// its previous value.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // TempConfig is filled before the notice is shown, and the window closes only after
            // the notice is dismissed.
            SetTempConfig();
            new Message("Изменения будут применены после перезапуска программы").ShowDialog();
            DialogResult = true;
        }

        /// <summary>
        /// DragMove needs the left button held down, which this handler guarantees, and lets the
        /// user drag the window by this border.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbIP.Text = App.Config.DbSettings.Ip;
            tbPort.Text = App.Config.DbSettings.Port.ToString();
            tbLogin.Text = App.Config.DbSettings.Login;
            tbPassword.Text = App.Config.DbSettings.Password;
            tbLocationCode.Text = App.Config.DbSettings.LocationCode;

            cbIsCheckDm.IsChecked = App.Config.CheckDm;
            rbCheckEas.IsChecked = App.Config.CheckEas;
            rbReadEas.IsChecked = App.Config.ReadEas;
            // The none option is selected only when neither reading nor checking EAS is enabled.
            rbEasNone.IsChecked = !App.Config.ReadEas && !App.Config.CheckEas;

            cbIsPlacesControl.IsChecked = App.Config.CheckPlaces;
            chbIsUseLogin.IsChecked = App.Config.DbSettings.IsUseLogin;
            rbOnline.IsChecked = App.Config.IsOnlineMode;
            rbOffline.IsChecked = !App.Config.IsOnlineMode;
            tbDelimiter.Text = App.Config.Delimiter;
            cbPlaySound.IsChecked = App.Config.PlaySound;
            cbWriteDmWhileReading.IsChecked = App.Config.WriteDm;
            chbChangeCountry.IsChecked = App.Config.DmToWrite.ChangeCountry;
            chbChangeIsil.IsChecked = App.Config.DmToWrite.ChangeIsil;
            chbChangeTypeUsage.IsChecked = App.Config.DmToWrite.ChangeTypeUsage;
            tbCountry.Text = App.Config.DmToWrite.Country;
            tbIsil.Text = App.Config.DmToWrite.Isil;
            cbTypeUsage.SelectedValue = App.Config.DmToWrite.TypeUsage;
            // The write-while-reading box is collapsed outside FullDm mode, but it is still loaded
            // here and saved in SetTempConfig, so its stored value carries through unchanged.
            cbWriteDmWhileReading.Visibility = App.Config.DmMode == DmMode.FullDm
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void SetTempConfig()
        {
            // A new Config is used so that App.Config keeps its current values until the program
            // restarts.
            var config = new Config();
            config.CheckDm = cbIsCheckDm.IsChecked.Value;
            config.CheckEas = rbCheckEas.IsChecked.Value;
            config.ReadEas = rbReadEas.IsChecked.Value;
            config.CheckPlaces = cbIsPlacesControl.IsChecked.Value;
            config.IsOnlineMode = rbOnline.IsChecked.Value;
            // Enc has no control in this window, so it is carried over unchanged.
            config.Enc = App.Config.Enc;
            config.Delimiter = tbDelimiter.Text;
            config.PlaySound = cbPlaySound.IsChecked.Value;
            config.WriteDm = cbWriteDmWhileReading.IsChecked.Value;
            // Port text that is not a valid Int32 is saved as 0, for example "abc" becomes 0 while
            // "5432" becomes 5432.
            int port;
            config.DbSettings = new DbSettings
            {
                DbName = "",
                Ip = tbIP.Text,
                Port = Int32.TryParse(tbPort.Text, out port) ? port : 0,
                IsUseLogin = chbIsUseLogin.IsChecked.Value,
                LocationCode = tbLocationCode.Text,
                Login = tbLogin.Text,
                Password = tbPassword.Text
            };
            // The type-usage choice is cast back to the TypeUsage that Window_Loaded put into
            // SelectedValue.
            config.DmToWrite = new DmData
            {
                ChangeCountry = chbChangeCountry.IsChecked.Value,
                ChangeIsil = chbChangeIsil.IsChecked.Value,
                ChangeTypeUsage = chbChangeTypeUsage.IsChecked.Value,
                Country = tbCountry.Text,
                Isil = tbIsil.Text,
                TypeUsage = (TypeUsage) cbTypeUsage.SelectedValue
            };
            // These values cannot be edited here and are copied from App.Config so the new config
            // does not reset them to defaults.
            config.DmMode = App.Config.DmMode;
            config.IsLanrovoReader = App.Config.IsLanrovoReader;
            config.ReadAfi = App.Config.ReadAfi;
            config.Ip = App.Config.Ip;
            config.AfiOffValue = App.Config.AfiOffValue;
            config.AfiOnValue = App.Config.AfiOnValue;
            config.OneOpenMode = App.Config.OneOpenMode;
            App.TempConfig = config;
        }
    }
}

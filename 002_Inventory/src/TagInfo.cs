/*
 * Row model for one RFID tag. Its Id is the DM value when DM is used and the serial number
 * otherwise. Name shows the bracketed Id when no real name is known. Only Name and Place raise
 * PropertyChanged.
 */
using System.ComponentModel;

namespace Inventory
{
    public class TagInfo : INotifyPropertyChanged
    {
        public string Sn { get; set; }
        public string Dm { get; set; }
        public bool IsTempId { get; set; } = false;
        public bool? Eas { get; set; }
        public bool EasWasChanged { get; set; }
        public bool DmWasChanged { get; set; }
        public bool IsDmUsed { get; set; }
        /// <summary>
        /// True when DM is not in use, or when it is in use and a DM value is present.
        /// </summary>
        public bool IsDmOk => !IsDmUsed || !string.IsNullOrEmpty(Dm);

        public string RealName = "";
        public string Name
        {
            get
            {
                // With RealName empty or the unknown marker and Id "123", Name returns " [123]",
                // with a leading space.
                if (string.IsNullOrEmpty(RealName) || RealName == "Неизвестная книга")
                    return string.Format(" [{0}]", Id);
                return RealName;
            }

            set
            {
                // The setter stores RealName, but the getter may return the bracketed Id, so
                // reading Name need not give back the value set.
                RealName = value;
                OnPropertyChange("Name");
            }
        }

        private string place = "";

        public string Place
        {
            get { return place; }
            set 
            {
                place = value;
                OnPropertyChange("Place");
            }
        }

        /// <summary>
        /// Id is computed and not notified, so changing Sn, Dm or IsDmUsed raises no
        /// PropertyChanged.
        /// </summary>
        public string Id => IsDmUsed ? this.Dm : this.Sn;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChange(string property)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
        }
    }
}

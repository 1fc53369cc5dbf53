/*
 * Runs an RFID inventory session in a WPF window. An inventory must be started through InvState
 * before reading can be toggled through ReadState, and stopping the inventory writes result files
 * and resets every list and counter. Reader events arrive from RfidWorker (and from MainWorker in
 * online mode) and are moved onto the UI thread with Dispatcher.BeginInvoke. They are then
 * filtered by the newTag and newFindedTag setters, which fill ReadedTags and recount matches
 * against the search and order lists. EAS and DM confirmations that arrive while not reading are
 * buffered and replayed when reading starts, while a timer polls reader availability through
 * BWIsReaderOpen. The SN-to-DM map in App.SnDms is loaded from tags.data at startup and written
 * back when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Inventory.Db;
using Inventory.Db.ThreadWorker;

namespace Inventory
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backs CanLoadSerials with a default of true; StartInventoryProcess sets it to false and
        /// StopInventory sets it back to true.
        /// </summary>
        public static readonly DependencyProperty CanLoadSerialsProperty =
            DependencyProperty.Register("CanLoadSerials", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));

        /// <summary>
        /// Run on every timer tick; its result comes back through the IsReaderOpen callback.
        /// </summary>
        private BWIsReaderOpen bwIsReaderOpen;
        /// <summary>
        /// Created only when online mode is on at construction, so other uses either go through ?.
        /// or sit inside an online-mode check.
        /// </summary>
        private MainWorker mainWorker;
        private RfidWorker rfidWorker;
        /// <summary>
        /// Stays null unless sound is enabled and sound.wav exists; while null, newFindedTag plays
        /// nothing when a search tag is found.
        /// </summary>
        private SoundPlayer alarm;
        private ReaderState readState;
        private InventoryState invState;

        private ImageSource green = BitmapFrame.Create(new Uri("pack://application:,,,/Inventory;component/Images/green.png", UriKind.RelativeOrAbsolute));
        private ImageSource orange = BitmapFrame.Create(new Uri("pack://application:,,,/Inventory;component/Images/orange.png", UriKind.RelativeOrAbsolute));
        private ImageSource red = BitmapFrame.Create(new Uri("pack://application:,,,/Inventory;component/Images/red.png", UriKind.RelativeOrAbsolute));
        /// <summary>
        /// A relative path, so it is resolved against the current directory rather than the
        /// executable's folder.
        /// </summary>
        private string soundPath = "sound.wav";
        public TagsStorage storage = new TagsStorage();
        private List<string> places = new List<string>();
        private ObservableCollection<TagInfo> readedTags = new ObservableCollection<TagInfo>();
        private ObservableCollection<TagInfo> tagsToFind = new ObservableCollection<TagInfo>();
        private ObservableCollection<TagInfo> tagsToOrder = new ObservableCollection<TagInfo>();
        private ObservableCollection<BookData> books = new ObservableCollection<BookData>();
        private DispatcherTimer tmrCheckReaderOpen = new DispatcherTimer();
        /// <summary>
        /// SNs of tags whose DM failed the check during this inventory; its size is what BadDmCount
        /// shows.
        /// </summary>
        private HashSet<string> NotDmTags = new HashSet<string>();
        private int findedTagsCount = 0;
        private int orderedTagsCount = 0;
        private int unknownTagsCount = 0;
        private int easToChangeCount = 0;
        private int easChangedCount = 0;
        private int badDmCount = 0;
        private int writedDmCount = 0;
        private IniFile ini = new IniFile("config.ini");
        /// <summary>
        /// SNs whose EAS confirmation arrived while reading but before the tag was listed;
        /// TagStore_Added marks such a tag as changed once it is read.
        /// </summary>
        private HashSet<string> _settedEasSns = new HashSet<string>();
        /// <summary>
        /// Confirmations received while not reading, held until ReaderStartRead replays them.
        /// </summary>
        private HashSet<string> _easToSave = new HashSet<string>();
        private HashSet<string> _dmToSave = new HashSet<string>();
        /// <summary>
        /// Counts consecutive failed reader checks; a successful check or StopInventory resets it
        /// to zero.
        /// </summary>
        private int tryCnt = 0;
        /// <summary>
        /// SNs already counted in EasToChangeCount during this inventory.
        /// </summary>
        private List<string> _easToChangeSns = new List<string>();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            // Fills App.SnDms from tags.data before any reader event can add entries to it.
            LoadSnDms();
            bwIsReaderOpen = new BWIsReaderOpen(new IsReaderOpenCallback(IsReaderOpen));
            rfidWorker = new RfidWorker();
            rfidWorker.TagStore.Added += TagStore_Added;
            rfidWorker.DmWrited += RfidWorker_DmWrited;
            rfidWorker.EasSetted += RfidWorker_EasSetted;
            // Assigned through the properties so the setters apply the initial button states: only
            // inventory start is enabled, and the read button shows the start label with the green
            // icon.
            InvState = InventoryState.Stoped;
            ReadState = ReaderState.Closed;
            // The poll interval in milliseconds comes from the Reader section of config.ini; if
            // the value is not numeric, int.Parse throws and the window is not constructed.
            int interval = int.Parse(ini.Read("CheckInverval", "Reader"));
            tmrCheckReaderOpen.Interval = TimeSpan.FromMilliseconds(interval);
            tmrCheckReaderOpen.Tick += TmrCheckReaderOpenTick;
            tmrCheckReaderOpen.Start();
            StartLoadinglists();
            // In online mode, names resolved by mainWorker come back through Tagstore_Updated.
            if (App.Config.IsOnlineMode)
            {
                mainWorker = new MainWorker();
                mainWorker.Tagstore.Updated += Tagstore_Updated;
            }
            if (App.Config.PlaySound && File.Exists(soundPath))
            {
                alarm = new SoundPlayer { SoundLocation = soundPath };
                // Loads the wave file once here, so later calls to Play do not have to read it
                // again.
                alarm.Load();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether an inventory session is open; it decides which menu buttons are enabled.
        /// </summary>
        public enum InventoryState
        {
            Started,
            Stoped
        }

        /// <summary>
        /// Opened means the reader answered a check but the workers are not reading; Read means the
        /// workers have been started.
        /// </summary>
        private enum ReaderState
        {
            Opened,
            Closed,
            Read
        }

        public List<string> Places
        {
            get { return places; }
            set
            {
                places = value;
                OnPropertyChanged("Places");
            }
        }

        public ObservableCollection<TagInfo> ReadedTags
        {
            get { return readedTags; }
            set
            {
                readedTags = value;
                OnPropertyChanged("ReadedTags");
            }
        }

        public ObservableCollection<TagInfo> TagsToFind
        {
            get { return tagsToFind; }
            set
            {
                tagsToFind = value;
                OnPropertyChanged("TagsToFind");
            }
        }

        public ObservableCollection<TagInfo> TagsToOrder
        {
            get { return tagsToOrder; }
            set
            {
                tagsToOrder = value;
                OnPropertyChanged("TagsToOrder");
            }
        }

        public ObservableCollection<BookData> Books
        {
            get { return books; }
            set
            {
                books = value;
                OnPropertyChanged("Books");
            }
        }

        /// <summary>
        /// The setter only updates the read button and raises no PropertyChanged. Closed and Opened
        /// look the same on the button; only Read shows the stop label with the red icon.
        /// </summary>
        private ReaderState ReadState
        {
            get { return readState; }
            set
            {
                switch (value)
                {
                    case ReaderState.Closed:
                        BtnStartRead.Text = "Старт";
                        BtnStartRead.Icon = green;
                        break;
                    case ReaderState.Opened:
                        BtnStartRead.Text = "Старт";
                        BtnStartRead.Icon = green;
                        break;
                    case ReaderState.Read:
                        BtnStartRead.Text = "Стоп";
                        BtnStartRead.Icon = red;
                        break;
                }
                readState = value;
            }
        }

        /// <summary>
        /// Stoped enables only the start button. Started enables stop, the intermediate save and
        /// the read button, although IsReaderOpen can disable the read button again.
        /// </summary>
        public InventoryState InvState
        {
            get { return invState; }
            set
            {
                switch (value)
                {
                    case InventoryState.Stoped:
                        MenuButtonsSetEnabled(true);
                        break;
                    case InventoryState.Started:
                        MenuButtonsSetEnabled(false);
                        break;
                }
                invState = value;
                OnPropertyChanged("InvState");
            }
        }

        /// <summary>
        /// A filter in front of newFindedTag. Null clears ReadedTags and does not reach
        /// newFindedTag.
        /// </summary>
        private TagInfo newTag
        {
            set
            {
                if (value != null)
                {
                    // Because && binds tighter than ||, a tag passes when it has a non-empty Id
                    // not yet in ReadedTags, or when DM checking is on, its DM is bad and its SN
                    // is not yet in NotDmTags. For example, a repeat read of a listed Id with a
                    // good DM is dropped.
                    if (!(string.IsNullOrEmpty(value.Id) || readedTags.Count(x => x.Id == value.Id) != 0)
                        || App.Config.CheckDm && !value.IsDmOk && !NotDmTags.Contains(value.Sn))
                    {
                        newFindedTag = value;
                    }
                }
                else
                {
                    readedTags.Clear();
                }
            }
        }

        /// <summary>
        /// Lists a tag and recomputes the match counts. Null clears ReadedTags, and the search and
        /// order counts are still recomputed, which brings them to 0 while those lists are loaded.
        /// </summary>
        private TagInfo newFindedTag
        {
            set
            {
                if (value != null)
                {
                    // A bad DM under DM checking only records the SN, unless that SN is already
                    // listed. It returns before the search and order counts are touched.
                    if (App.Config.CheckDm && !value.IsDmOk)
                    {
                        if (ReadedTags.Any(t => t.Sn == value.Sn)) return;
                        if (!NotDmTags.Contains(value.Sn)) NotDmTags.Add(value.Sn);
                        BadDmCount = NotDmTags.Count;
                        return;
                    }
                    if (App.Config.IsOnlineMode)
                    {
                        // Inserting at index 0 keeps the newest tag at the top of the list;
                        // mainWorker later reports resolved names through Tagstore_Updated.
                        ReadedTags.Insert(0, storage.GetOrCreateTagByData(value));
                        mainWorker.AddTag(value);
                    }
                    else
                    {
                        // A tag whose DM now passes removes its SN from the bad-DM set, so
                        // BadDmCount drops by one.
                        if (App.Config.CheckDm && NotDmTags.Contains(value.Sn))
                        {
                            try
                            {
                                NotDmTags.Remove(value.Sn);
                                BadDmCount = NotDmTags.Count;
                            }
                            catch
                            {
                            }
                        }
                        // A tag is unknown when no loaded book has its Id; the unknown count is
                        // then rebuilt from the RealName label of every listed tag.
                        bool isUnknown = Books.All(x => x.Id != value.Id);
                        ReadedTags.Insert(0, storage.SetTagNameByTag(value, isUnknown));
                        UnknownTagsCount = ReadedTags.Count(t => t.RealName.Equals("Неизвестная книга"));
                    }
                }
                else
                {
                    ReadedTags.Clear();
                }

                // Intersect works on distinct Ids, so repeat reads do not raise the count. The
                // alarm sounds only when the count grows, for example from 2 to 3, and a playback
                // error is ignored.
                if (tagsToFind.Any())
                {
                    int before = findedTagsCount;
                    FindedTagsCount = ReadedTags.Select(x => x.Id)
                        .Intersect(TagsToFind.Select(x => x.Id).ToList())
                        .Count();
                    if (alarm != null && before < FindedTagsCount)
                    {
                        try
                        {
                            alarm.Play();
                        }
                        catch
                        {
                        }
                    }
                }

                // Same count for the order list, without sound; the count is left as it is when
                // the list is empty.
                if (tagsToOrder.Any())
                    OrderedTagsCount = ReadedTags.Select(x => x.Id)
                        .Intersect(TagsToOrder.Select(x => x.Id).ToList())
                        .Count();
            }
        }

        public int FindedTagsCount
        {
            get { return findedTagsCount; }
            set
            {
                findedTagsCount = value;
                OnPropertyChanged("FindedTagsCount");
            }
        }

        public int OrderedTagsCount
        {
            get { return orderedTagsCount; }
            set
            {
                orderedTagsCount = value;
                OnPropertyChanged("OrderedTagsCount");
            }
        }

        public int UnknownTagsCount
        {
            get { return unknownTagsCount; }
            set
            {
                unknownTagsCount = value;
                OnPropertyChanged("UnknownTagsCount");
            }
        }

        public int EasToChangeCount
        {
            get { return easToChangeCount; }
            set
            {
                easToChangeCount = value;
                OnPropertyChanged("EasToChangeCount");
            }
        }

        public int EasChangedCount
        {
            get { return easChangedCount; }
            set
            {
                easChangedCount = value;
                OnPropertyChanged("EasChangedCount");
            }
        }

        public int BadDmCount
        {
            get { return badDmCount; }
            set
            {
                badDmCount = value;
                OnPropertyChanged("BadDmCount");
            }
        }

        public int WritedDmCount
        {
            get { return writedDmCount; }
            set
            {
                writedDmCount = value;
                OnPropertyChanged("WritedDmCount");
            }
        }

        public bool CanLoadSerials
        {
            get { return (bool)GetValue(CanLoadSerialsProperty); }
            set { SetValue(CanLoadSerialsProperty, value); }
        }

        /// <summary>
        /// true is the idle layout, with only inventory start enabled; false enables stop, the
        /// intermediate save and the read button.
        /// </summary>
        private void MenuButtonsSetEnabled(bool val)
        {
            BtnInventoryStart.IsEnabled = val;
            BtnInventoryStop.IsEnabled = !val;
            BtnSaveMiddleResult.IsEnabled = !val;
            BtnStartRead.IsEnabled = !val;
        }

        /// <summary>
        /// Raised by RfidWorker off the UI thread, so the work is queued to the dispatcher. When
        /// not reading, the SN is buffered once. When reading, a listed tag is marked and the
        /// changed count is rebuilt; an unlisted SN is kept in _settedEasSns for TagStore_Added.
        /// </summary>
        private void RfidWorker_EasSetted(string sn)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ReadState != ReaderState.Read)
                {
                    if (!_easToSave.Contains(sn)) _easToSave.Add(sn);
                }
                else
                {
                    TagInfo tag = ReadedTags.FirstOrDefault(x => x.Sn == sn);
                    if (tag != null)
                    {
                        tag.EasWasChanged = true;
                        EasChangedCount = ReadedTags.Count(x => x.EasWasChanged);
                    }
                    else
                    {
                        _settedEasSns.Add(sn);
                    }
                }
            }));
        }

        /// <summary>
        /// Like the EAS handler, except that while reading, an SN not yet in ReadedTags is dropped
        /// instead of being kept for later.
        /// </summary>
        private void RfidWorker_DmWrited(string sn)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ReadState != ReaderState.Read)
                {
                    if (!_dmToSave.Contains(sn)) _dmToSave.Add(sn);
                }
                else
                {
                    TagInfo tag = ReadedTags.FirstOrDefault(x => x.Sn == sn);
                    if (tag != null && ReadState == ReaderState.Read)
                    {
                        tag.DmWasChanged = true;
                        WritedDmCount = ReadedTags.Count(x => x.DmWasChanged);
                    }
                }
            }));
        }

        /// <summary>
        /// The entry point for every tag the reader reports. It is queued to the UI thread, and
        /// tags that arrive when not reading are ignored.
        /// </summary>
        private void TagStore_Added(TagInfo tag)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ReadState != ReaderState.Read) return;
                // Records a non-empty DM under the tag's SN; SaveSnDms writes this map to
                // tags.data on close.
                if (!string.IsNullOrEmpty(tag.Dm)) App.SnDms[tag.Sn] = tag.Dm;
                bool needEasChange = App.Config.CheckEas && tag.Eas == false;
                if (needEasChange)
                {
                    // _easToChangeSns keeps each SN counted once in EasToChangeCount. A repeat read of
                    // such a tag returns here and is not passed on to newTag again.
                    if (_easToChangeSns.Any(x => x == tag.Sn)) return;
                    if (_settedEasSns.Contains(tag.Sn))
                    {
                        tag.EasWasChanged = true;
                    }
                    EasToChangeCount += 1;
                    _easToChangeSns.Add(tag.Sn);
                }
                // Recounted here because a DM confirmation may already have marked a listed tag.
                if (App.Config.WriteDm) WritedDmCount = ReadedTags.Count(x => x.DmWasChanged);
                newTag = tag;
                // Counted once newTag has listed the tag.
                if (needEasChange) EasChangedCount = ReadedTags.Count(x => x.EasWasChanged);
            }));
        }

        /// <summary>
        /// Online-mode name update from mainWorker. It names the tag as known and rebuilds the
        /// unknown count from ReadedTags.
        /// </summary>
        private void Tagstore_Updated(TagInfo el)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                storage.SetTagNameByTag(el, false);
                UnknownTagsCount = ReadedTags.Count(x => x.RealName.Equals("Неизвестная книга"));
            }));
        }

        /// <summary>
        /// Same as the reading branch of RfidWorker_EasSetted, but an SN that is not listed is
        /// dropped.
        /// </summary>
        private void EasWorker_EasSetted(string sn)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TagInfo tag = ReadedTags.FirstOrDefault(x => x.Sn == sn);
                if (tag != null && ReadState == ReaderState.Read)
                {
                    tag.EasWasChanged = true;
                    EasChangedCount = ReadedTags.Count(x => x.EasWasChanged);
                }
            }));
        }

        private void TmrCheckReaderOpenTick(object sender, EventArgs e)
        {
            bwIsReaderOpen.Run();
        }

        /// <summary>
        /// Asks for a reader check at once instead of waiting for the next tick, so the read button
        /// can be enabled soon after the inventory starts.
        /// </summary>
        private void BtnInventoryStart_Click(object sender, EventArgs e)
        {
            InventoryProcesses();
            TmrCheckReaderOpenTick(null, null);
        }

        /// <summary>
        /// Shared by the start and stop buttons; the current InvState decides which action runs.
        /// </summary>
        private void InventoryProcesses()
        {
            switch (InvState)
            {
                case InventoryState.Started:
                    StopInventoryProcess();
                    break;
                case InventoryState.Stoped:
                    StartInventoryProcess();
                    break;
            }
        }

        /// <summary>
        /// Closed and Opened stop straight away. While reading, the user must confirm under the
        /// splash overlay; declining leaves both the reading and the inventory running.
        /// </summary>
        private void StopInventoryProcess()
        {
            switch (ReadState)
            {
                case ReaderState.Closed:
                    StopInventory(false);
                    break;
                case ReaderState.Opened:
                    StopInventory(true);
                    break;
                case ReaderState.Read:
                    QuestDialog dialog = new QuestDialog("Подтвердите действие", "Остановить чтение меток?");
                    mainSplash.Visibility = Visibility.Visible;
                    if (dialog.ShowDialog().Value)
                    {
                        ReaderStopRead();
                        StopInventory(true);
                    }
                    mainSplash.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Writes the full read list, plus the found and ordered intersections when they are
        /// non-empty. Each file is named with a dd.MM.yyyy HH.mm.ss stamp taken by its own
        /// DateTime.Now call, so the names can differ by a second.
        /// </summary>
        private void StopInventory(bool isNeedCloseReader)
        {
            bool isSaved = Save("inv_result_" + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".txt", ReadedTags.Select(t => t.Id));
            List<string> found = TagsToFind.Select(f => f.Id).Intersect(ReadedTags.Select(t => t.Id)).ToList();
            if (found.Count > 0)
            {
                isSaved &= Save("search_result_" + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".txt", found);
            }
            List<string> ordered = TagsToOrder.Select(f => f.Id).Intersect(ReadedTags.Select(t => t.Id)).ToList();
            if (ordered.Count > 0)
            {
                isSaved &= Save("orders_result_" + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".txt", ordered);
            }
            // A result that could not be written keeps the inventory running with its tags, so that
            // it can be stopped and saved again.
            if (!isSaved) return;
            InvState = InventoryState.Stoped;
            rfidWorker?.StopInventory();
            CanLoadSerials = true;
            // Both setters run while the search and order lists are still loaded, so
            // FindedTagsCount and OrderedTagsCount are recomputed to 0. Once the lists are cleared
            // below, nothing else resets them.
            newTag = null;
            newFindedTag = null;
            _settedEasSns.Clear();
            _easToSave.Clear();
            _dmToSave.Clear();
            ReadedTags.Clear();
            NotDmTags.Clear();
            BadDmCount = 0;
            WritedDmCount = 0;
            storage.Clear();
            _easToChangeSns.Clear();
            tryCnt = 0;
            // Storage was just cleared, so the loaded full book list is put back to keep its names
            // for the next inventory.
            foreach (BookData book in Books)
            {
                storage.SetTagNameByTag(new TagInfo { Sn = book.Id, Dm = book.Id, Name = book.Name, Place = book.Place, IsTempId = true }, false);
            }
            UnknownTagsCount = 0;
            EasToChangeCount = 0;
            EasChangedCount = 0;
            TagsToFind.Clear();
            TagsToOrder.Clear();
        }

        /// <summary>
        /// Only opens the session; reading starts separately from the read button.
        /// </summary>
        private void StartInventoryProcess()
        {
            InvState = InventoryState.Started;
            CanLoadSerials = false;
        }

        /// <summary>
        /// Only changes the displayed reader state; no worker is touched.
        /// </summary>
        private bool ReaderClose()
        {
            ReadState = ReaderState.Closed;
            return true;
        }

        /// <summary>
        /// ReadState is set to Read first, so that replayed confirmations, which run later through
        /// the dispatcher, take the reading branch. The buffers are copied with ToList before they
        /// are cleared.
        /// </summary>
        private void ReaderStartRead()
        {
            try
            {
                ReadState = ReaderState.Read;
                _easToSave.ToList().ForEach(t => RfidWorker_EasSetted(t));
                _easToSave.Clear();
                _dmToSave.ToList().ForEach(d => RfidWorker_DmWrited(d));
                _dmToSave.Clear();
                rfidWorker?.Start();
                mainWorker?.Start();
            }
            catch (Exception ex)
            {
                // A failure to start a worker is shown together with its inner exception message,
                // and ReadState stays Read.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Does nothing unless reading. It goes back to Opened, not Closed, so the next click
        /// starts reading again.
        /// </summary>
        private void ReaderStopRead()
        {
            if (ReadState != ReaderState.Read) return;
            ReadState = ReaderState.Opened;
            rfidWorker?.Stop();
            mainWorker?.Stop();
        }

        private void BtnInventoryStop_Click(object sender, EventArgs e)
        {
            InventoryProcesses();
        }

        private void BtnStartRead_Click(object sender, EventArgs e)
        {
            ReaderProcesses();
        }

        /// <summary>
        /// Closed and Opened both start reading, so the button works before the first successful
        /// reader check.
        /// </summary>
        private void ReaderProcesses()
        {
            switch (ReadState)
            {
                case ReaderState.Closed:
                    ReaderStartRead();
                    break;
                case ReaderState.Read:
                    ReaderStopRead();
                    break;
                case ReaderState.Opened:
                    ReaderStartRead();
                    break;
            }
        }

        /// <summary>
        /// Picks the panel from the button's name; an unrecognised name leaves panel null and
        /// nothing animates. The width is animated over 900 ms.
        /// </summary>
        private void BeginToggleSettingsAnimate(double from, double to, Button sender)
        {
            Border panel = null;
            switch (sender.Name)
            {
                case "BtnToggleSettignsAll":
                    panel = ToggleSettingsAll;
                    break;
                case "BtnToggleSettignsSearch":
                    panel = ToggleSettingsSearch;
                    break;
                case "BtnToggleSettignsOrders":
                    panel = ToggleSettingsOrders;
                    break;
            }
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(900));
            panel?.BeginAnimation(FrameworkElement.WidthProperty, animation);
        }

        /// <summary>
        /// The button's own text holds the toggle state: the collapse label animates the width from
        /// 500 to 50 and switches to the expand label, and the other label does the reverse.
        /// </summary>
        private void BtnToggleSettigns_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button == null) return;
            if (button.Text == "Свернуть")
            {
                BeginToggleSettingsAnimate(500, 50, button);
                button.Text = "Развернуть";
            }
            else
            {
                BeginToggleSettingsAnimate(50, 500, button);
                button.Text = "Свернуть";
            }
        }

        /// <summary>
        /// Writes one line per item to Inv under the current directory, creating the folder and
        /// overwriting a file of the same name. Any error is shown and gives false.
        /// </summary>
        private bool Save(string fileName, IEnumerable<string> source)
        {
            try
            {
                // Uses the current directory, unlike tags.data, which is kept next to the
                // executable.
                string path = Path.Combine(Environment.CurrentDirectory, "Inv");
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                path = Path.Combine(path, fileName);
                using (StreamWriter writer = new StreamWriter(path))
                {
                    foreach (string line in source)
                    {
                        writer.WriteLine(line);
                    }
                    writer.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs only when place checking is on; a missing Data folder or places.txt leaves Places
        /// as it was. Lines are read in the system default encoding and trimmed, and duplicates are
        /// dropped while first-seen order is kept.
        /// </summary>
        private void StartLoadinglists()
        {
            if (!App.Config.CheckPlaces) return;
            string dataDir = Path.Combine(Environment.CurrentDirectory, "Data");
            if (!Directory.Exists(dataDir)) return;
            string placesFile = Path.Combine(dataDir, "places.txt");
            if (!File.Exists(placesFile)) return;
            List<string> list = new List<string>();
            using (StreamReader reader = new StreamReader(placesFile, Encoding.Default))
            {
                while (!reader.EndOfStream)
                {
                    string place = reader.ReadLine()?.Trim();
                    if (!list.Contains(place)) list.Add(place);
                }
            }
            Places = list;
        }

        /// <summary>
        /// Saves a snapshot of the read Ids without stopping the inventory or clearing anything.
        /// </summary>
        private void BtnSaveMiddleResult_Click(object sender, EventArgs e)
        {
            Save("middle_inv_result_" + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".txt", ReadedTags.Select(t => t.Id));
        }

        private void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Each failed check is counted, and the reader is stopped and closed once tryCnt is
        /// already above 3. Failures 1 to 4 see tryCnt 0 to 3 and do nothing, while the fifth sees
        /// 4 and closes, as does every later failure. A successful check resets the count, moves
        /// Closed to Opened and enables the read button during an inventory.
        /// </summary>
        public void IsReaderOpen(bool isOpen)
        {
            if (!isOpen)
            {
                if (tryCnt > 3)
                {
                    ReaderStopRead();
                    ReaderClose();
                    BtnStartRead.IsEnabled = false;
                }
                tryCnt++;
            }
            else
            {
                tryCnt = 0;
                if (readState == ReaderState.Closed) ReadState = ReaderState.Opened;
                if (InvState == InventoryState.Started) BtnStartRead.IsEnabled = true;
            }
        }

        /// <summary>
        /// A places list replaces Places. A full list is merged into Books by Id and seeds storage
        /// names; search and order lists replace their previous contents. Each book Id serves as
        /// both Sn and Dm of a temporary tag.
        /// </summary>
        private void btnLoadTagsList_Click(object sender, EventArgs e)
        {
            CheckListType dialog = new CheckListType();
            if (!dialog.ShowDialog().Value) return;
            switch (dialog.ListType)
            {
                case ListTypes.PlacesList:
                    Places = dialog.Places;
                    break;
                case ListTypes.FullList:
                    List<BookData> fullList = dialog.Books.Distinct(new BookDataComparer()).ToList();
                    foreach (BookData book in fullList)
                    {
                        if (Books.All(x => x.Id != book.Id)) Books.Add(book);
                        storage.SetTagNameByTag(new TagInfo { Sn = book.Id, Dm = book.Id, Name = book.Name, Place = book.Place, IsTempId = true }, false);
                    }
                    break;
                case ListTypes.SearchList:
                    tagsToFind.Clear();
                    List<BookData> searchList = dialog.Books.Distinct(new BookDataComparer()).ToList();
                    foreach (BookData book in searchList)
                    {
                        tagsToFind.Add(storage.GetOrCreateTagByData(new TagInfo { Sn = book.Id, Dm = book.Id, Name = book.Name, Place = book.Place, IsTempId = true }));
                    }
                    break;
                case ListTypes.OrderList:
                    tagsToOrder.Clear();
                    List<BookData> orderList = dialog.Books.Distinct(new BookDataComparer()).ToList();
                    foreach (BookData book in orderList)
                    {
                        tagsToOrder.Add(storage.GetOrCreateTagByData(new TagInfo { Sn = book.Id, Dm = book.Id, Name = book.Name, Place = book.Place, IsTempId = true }));
                    }
                    break;
            }
        }

        private void BtnToggleSettignsAll_Click(object sender, EventArgs e)
        {
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            new SettingsWnd().ShowDialog();
        }

        /// <summary>
        /// Saves the settings first, then the SN-to-DM map.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            SaveSettings();
            SaveSnDms();
        }

        /// <summary>
        /// Pending settings in App.TempConfig take precedence over the active App.Config.
        /// </summary>
        private void SaveSettings()
        {
            Config config = App.TempConfig == null ? App.Config : App.TempConfig;
            App.Holder.SaveSettingToFile(config.GetValuesToSave());
        }

        /// <summary>
        /// Also empties storage, so names taken from the full list are lost.
        /// </summary>
        private void btnClearBooks_Click(object sender, RoutedEventArgs e)
        {
            Books.Clear();
            storage.Clear();
        }

        private void CbKeepingPlaces_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection stores an empty string instead of null.
            App.CurrentPlace = (string)cbKeepingPlaces.SelectedItem ?? "";
        }

        /// <summary>
        /// Reads key=value lines from tags.data next to the executable, and later lines override
        /// earlier ones. A line without '=' throws on parts[1] and is skipped; for "A=B=C", A maps
        /// to B.
        /// </summary>
        private void LoadSnDms()
        {
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string file = Path.Combine(dir, "tags.data");
            if (!File.Exists(file)) return;
            string[] lines = File.ReadAllLines(file);
            foreach (string line in lines)
            {
                try
                {
                    string[] parts = line.Split('=');
                    App.SnDms[parts[0]] = parts[1];
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Overwrites tags.data with one SN=DM line for each entry, in the format LoadSnDms reads.
        /// </summary>
        private void SaveSnDms()
        {
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string file = Path.Combine(dir, "tags.data");
            using (StreamWriter writer = new StreamWriter(file))
            {
                foreach (KeyValuePair<string, string> pair in App.SnDms)
                {
                    writer.WriteLine(string.Format("{0}={1}", pair.Key, pair.Value));
                }
            }
        }
    }
}

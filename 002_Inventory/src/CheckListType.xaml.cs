/*
 * Dialog where the user picks a list type with a radio button and then a text file to load. The
 * file's lines are trimmed and de-duplicated in first-seen order. Book lists of any of the three
 * book kinds are split into Id, Name and Place by the configured delimiter into Books, while a
 * places list is kept as raw strings in Places. The caller reads ListType, Books and Places after
 * the dialog returns.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Inventory
{
    public partial class CheckListType
    {
        public ListTypes ListType { get; set; }

        public List<BookData> Books = new List<BookData>();
        public List<string> Places = new List<string>();

        public CheckListType()
        {
            InitializeComponent();
        }

        private void btnLoadData_Click(object sender, EventArgs e)
        {
            // The checked radio button's Tag carries the numeric ListTypes value that is cast
            // below.
            var rb = grdItems.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked.HasValue && r.IsChecked.Value);
            ListType = (ListTypes) Convert.ToInt32(rb.Tag);

            ShowLoadDialog();
        }

        private void ShowLoadDialog()
        {
            var ofd = new OpenFileDialog();
            var dialogTrue = ofd.ShowDialog(this);

            if (dialogTrue.HasValue && dialogTrue.Value)
            {
                var items = new List<string>();
                
                // Unchecked means the system default encoding is used to read the file.
                var useUtf8 = chbUTF8.IsChecked?? false;
                using (var reader = new System.IO.StreamReader(ofd.FileName, useUtf8 ? System.Text.Encoding.UTF8 : System.Text.Encoding.Default))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine()?.Trim();
                        // Skipping lines already seen keeps the first occurrence and its position,
                        // so the order of the file is preserved.
                        if (!items.Contains(line)) items.Add(line);
                    }
                    items = items.Distinct().ToList();
                }

                // The three book list kinds share one parser; only the places list is stored
                // unparsed.
                switch (ListType)
                {
                    case ListTypes.FullList:
                    case ListTypes.SearchList:
                    case ListTypes.OrderList:
                        LoadBooksList(items);
                        break;
                    case ListTypes.PlacesList:
                        LoadBookPlaces(items);
                        break;
                }
            }

            // This runs even when the file dialog is cancelled, so the dialog still reports true,
            // with Books and Places left empty.
            DialogResult = true;
        }

        private void LoadBookPlaces(List<string> places)
        {
            Places = places;
        }

        private void LoadBooksList(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                // With delimiter ";" the line "123;Title;A1" gives Id "123", Name "Title", Place
                // "A1"; a line "123" gives Id "123" with empty Name and Place.
                var fields = line.Split(new []{App.Config.Delimiter}, StringSplitOptions.None);
                if (fields.Length == 0) continue;

                var id = fields[0];
                var name = fields.Length > 1 ? fields[1] : "";
                var place = fields.Length > 2 ? fields[2] : "";

                Books.Add(new BookData {Name = name, Place = place, Id = id});
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the borderless window be dragged by its border.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}

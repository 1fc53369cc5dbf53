/*
 * Two style selectors colour grid rows of TagInfo. The first marks a tag as found when
 * MainWindow.ReadedTags holds its Id, and as not found otherwise. The second styles read tags,
 * setting unknown books apart. Both swap in a place-error style when place checking is on, a
 * current place is set and the tag's place differs from it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Inventory
{
    public class RowStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is TagInfo)
            {
                var tag = item as TagInfo;
                // Found means any read tag has the same Id, compared case-sensitively here.
                if (((MainWindow)Application.Current.MainWindow).ReadedTags.Any(i => i.Id == tag.Id))
                {
                    // With CheckPlaces on, CurrentPlace "A1" and tag.Place "B2" the row gets
                    // FindedPlaceError; with CurrentPlace empty it gets Finded whatever the place.
                    return (App.Config.CheckPlaces && !string.IsNullOrEmpty(App.CurrentPlace) && tag.Place != App.CurrentPlace) ? FindedPlaceError : Finded;
                }
                else
                {
                    return NotFinded;
                }
            }
            // Rows that are not TagInfo get the NotItem style.
            return NotItem;
        }

        public Style Finded { get; set; }
        public Style NotFinded { get; set; }
        public Style NotItem { get; set; }

        public Style FindedPlaceError { get; set; }

    }

    public class RowStyleSelectorAllTags : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is TagInfo)
            {
                var tag = item as TagInfo;
                
                // Matches the marker name that TagsStorage gives to unknown books.
                if(tag.RealName == "Неизвестная книга")
                    return UnknownBook;

                return (App.Config.CheckPlaces && !string.IsNullOrEmpty(App.CurrentPlace) && tag.Place != App.CurrentPlace) ? BookOkPlaceError : BookOk;
            }

            // Returning null leaves the row with its default style.
            return null;
        }

        public Style BookOk { get; set; }
        public Style UnknownBook { get; set; }

        public Style BookOkPlaceError { get; set; }

    }

}

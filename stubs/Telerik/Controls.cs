// Stand-in for Telerik UI for WPF (not on NuGet): only RadGridView and RadBusyIndicator, with the
// members that MainWindow.xaml uses, under the xmlns it names.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik")]

namespace Telerik
{
    /// <summary>
    /// The grid is a plain DataGrid.
    /// </summary>
    public class RadGridView : DataGrid
    {
    }

    /// <summary>
    /// Shows its Content, and over it BusyContent through BusyContentTemplate while IsBusy.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator));
        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator));
        public static readonly DependencyProperty BusyContentTemplateProperty =
            DependencyProperty.Register("BusyContentTemplate", typeof(DataTemplate), typeof(RadBusyIndicator));

        private static readonly ControlTemplate BusyTemplate = CreateTemplate();

        public RadBusyIndicator()
        {
            Template = BusyTemplate;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        public DataTemplate BusyContentTemplate
        {
            get { return (DataTemplate)GetValue(BusyContentTemplateProperty); }
            set { SetValue(BusyContentTemplateProperty, value); }
        }

        /// <summary>
        /// Builds a template that only stacks BusyContent over Content and toggles its visibility
        /// from IsBusy. Telerik's own indicator also draws an animated progress bar, which this
        /// stub lacks.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var busy = new FrameworkElementFactory(typeof(ContentPresenter));
            busy.SetBinding(ContentPresenter.ContentProperty, FromParent("BusyContent"));
            busy.SetBinding(ContentPresenter.ContentTemplateProperty, FromParent("BusyContentTemplate"));
            var visibility = FromParent("IsBusy");
            visibility.Converter = new BooleanToVisibilityConverter();
            busy.SetBinding(UIElement.VisibilityProperty, visibility);
            grid.AppendChild(busy);
            return new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = grid };
        }

        private static Binding FromParent(string property)
        {
            return new Binding(property) { RelativeSource = RelativeSource.TemplatedParent };
        }
    }
}

/*
 * A WPF value converter that shows a nullable flag as one of three images, each loaded once into
 * static fields from the application's resources. Null gives the question image, true the green
 * image and false the red image. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Inventory.Converters
{
    public class BoolToImageConverter : IValueConverter
    {
        private static ImageSource imgEasOn = BitmapFrame.Create(new Uri(@"pack://application:,,,/;component/Images/green.png"));
        private static ImageSource imgEasOff = BitmapFrame.Create(new Uri(@"pack://application:,,,/;component/Images/red.png"));
        private static ImageSource imgEasNull = BitmapFrame.Create(new Uri(@"pack://application:,,,/;component/Images/question.png"));
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return imgEasNull;
            // Any non-null value that is not a bool throws InvalidCastException here.
            return (bool)value ? imgEasOn : imgEasOff;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

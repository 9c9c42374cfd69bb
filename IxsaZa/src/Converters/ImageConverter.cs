/*
 * Maps a bool binding to a checkbox image: true gives checked.png and false gives uncheck.png.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxsaZa.Converters
{
	public class ImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((bool)value)
			{
				return ImageSource.FromFile("checked.png");
			}
			else
			{
				return ImageSource.FromFile("uncheck.png");
			}
		}

		/// <summary>
		/// Returns true only when the value equals a newly created checked.png source; anything
		/// else gives false.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value.Equals(ImageSource.FromFile("checked.png")))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}

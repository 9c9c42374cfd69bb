/*
 * Colors by a bool flag: true is Green and false is Black. ConvertBack reads Green as true and
 * every other color as false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxsaZa.Converters
{
	public class SyncColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((bool)value)
			{
				return Color.Green;
			}
			else
			{
				return Color.Black;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((Color)value == Color.Green)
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

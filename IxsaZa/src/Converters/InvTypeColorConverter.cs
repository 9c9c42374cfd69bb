/*
 * Turns a type code into a color: "s" gives null, so no color is set, and any other value, null
 * included, gives IndianRed. ConvertBack maps IndianRed to "r" and any other color to "s".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxsaZa.Converters
{
	public class InvTypeColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo language)
		{
			if (value as string == "s")
			{
				return null;
			}
			else
			{
				return Color.IndianRed;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
		{
			if ((Color)value == Color.IndianRed)
			{
				return "r";
			}
			else
			{
				return "s";
			}
		}
	}
}

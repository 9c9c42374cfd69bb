/*
 * Shows a decimal NumberValue as formatted text, with no path from the label's Text back to the
 * value. Setting NumberValue, or changing FormatString, rewrites Text using the format, or N0 when
 * no format is given. The constructor applies a style from the application's resources.
 */
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class NumericLabel : Label
    {
        public static readonly BindableProperty FormatStringProperty =
            BindableProperty.Create(
                "FormatString",
                typeof(string),
                typeof(NumericLabel),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var entry = bindable as NumericLabel;
                    // Reformats from the current Text rather than from NumberValue; if that Text
                    // doesn't parse as a plain number, value is 0.
                    decimal.TryParse(entry.Text ?? "0", out decimal value);
                    if (!string.IsNullOrWhiteSpace(newValue?.ToString()))
                    {
                        entry.Text = string.Format(newValue?.ToString(), value);
                    }
                    else
                    {
                        entry.Text = string.Format("{0:N0}", value);
                    }
                });

        public static readonly BindableProperty NumberValueProperty =
            BindableProperty.Create(
                "NumberValue",
                typeof(decimal),
                typeof(NumericLabel),
                default(decimal),
                BindingMode.TwoWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var entry = bindable as NumericLabel;

                    // newValue is a boxed decimal; it is turned into text and parsed back, giving
                    // 0 if parsing fails.
                    decimal.TryParse(newValue?.ToString() ?? "0", out decimal value);

                    if (!string.IsNullOrWhiteSpace(entry.FormatString))
                    {
                        entry.Text = string.Format(entry.FormatString, value);
                    }
                    else
                    {
                        entry.Text = string.Format("{0:N0}", value);
                    }
                });

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set { SetValue(FormatStringProperty, value); }
        }

        public decimal NumberValue
        {
            get => (decimal)GetValue(NumberValueProperty);
            set { SetValue(NumberValueProperty, value); }
        }

        public NumericLabel()
        {
            // Each label needs Application.Current to be set and to hold a Style under
            // "CustomLabelFont" when the label is built.
            this.Style = (Style)Application.Current.Resources["CustomLabelFont"];
        }
    }
}

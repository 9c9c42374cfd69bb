/*
 * Keeps a decimal NumberValue and the entry's Text in step in both directions. Typing raises
 * TextChanged, which parses the text into NumberValue, while setting NumberValue or FormatString
 * from code writes formatted text. The internalChanged flag is raised around each write the
 * control makes itself, so the two paths don't feed back into each other. Gaining focus swaps in
 * the plain number for editing, and losing focus reapplies FormatString when one is set.
 */
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class NumericEntry : Entry
    {
        /// <summary>
        /// True while the control is writing its own Text or NumberValue; TextChanged ignores
        /// changes while it is set, and NumberValue's handler skips reformatting.
        /// </summary>
        bool internalChanged;

        #region Bindable Properties
        public static readonly BindableProperty FormatStringProperty =
            BindableProperty.Create(
                "FormatString",
                typeof(string),
                typeof(NumericEntry),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var entry = bindable as NumericEntry;
                    // Formats from NumberValue; the flag keeps TextChanged from parsing the
                    // formatted text back into the value.
                    decimal value = entry.NumberValue;
                    entry.internalChanged = true;
                    if (!string.IsNullOrWhiteSpace(newValue?.ToString()))
                    {
                        // FormatString is a composite format with a {0} slot, such as "{0:C2}",
                        // filled with the current NumberValue.
                        entry.Text = string.Format(newValue?.ToString(), value);
                    }
                    else
                    {
                        entry.Text = string.Format("{0:N0}", value);
                    }
                    entry.internalChanged = false;
                });

        public static readonly BindableProperty NumberValueProperty =
            BindableProperty.Create(
                "NumberValue",
                typeof(decimal),
                typeof(NumericEntry),
                default(decimal),
                BindingMode.TwoWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var entry = bindable as NumericEntry;
                    // Raised on every value change, including ones that come from typing, because
                    // it runs before the internalChanged check.
                    entry.NumberValueChanged?.Invoke(bindable, (decimal)newValue);
                    // A change that came from TextChanged leaves the user's text as typed instead
                    // of reformatting it mid-edit.
                    if (entry.internalChanged) return;
                    entry.internalChanged = true;
                    if (!string.IsNullOrWhiteSpace(entry.FormatString))
                    {
                        entry.Text = string.Format(entry.FormatString, (decimal)newValue);
                    }
                    else
                    {
                        // With no FormatString the value is shown in N0 format, rounded to a whole
                        // number with group separators; for example, 1234.56 shows as "1,235"
                        // under a culture that groups with commas.
                        entry.Text = string.Format("{0:N0}", (decimal)newValue);
                    }
                    entry.internalChanged = false;
                });
        #endregion

        #region Events
        public event System.EventHandler<decimal> NumberValueChanged;
        #endregion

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

        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += NumericEntry_TextChanged;
            Focused += NumericEntry_Focused;
            Unfocused += NumericEntry_Unfocused;
        }

        void NumericEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (internalChanged) return;
            // Clearing the box stores 0.
            if (e.NewTextValue == "")
            {
                internalChanged = true;
                this.NumberValue = 0;
                internalChanged = false;
            }
            else
            {
                // The parse result is ignored: when the text doesn't parse, for example "abc",
                // value stays 0 and that is what gets stored.
                decimal.TryParse(e.NewTextValue, out decimal value);
                internalChanged = true;
                this.NumberValue = value;
                internalChanged = false;
            }
        }

        /// <summary>
        /// Reformats only when FormatString is set; otherwise the plain text shown on focus stays
        /// as it is.
        /// </summary>
        void NumericEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.FormatString))
            {
                internalChanged = true;
                this.Text = string.Format(this.FormatString, NumberValue);
                internalChanged = false;
            }
        }

        void NumericEntry_Focused(object sender, FocusEventArgs e)
        {
            // Strips formatting for editing by showing the raw NumberValue.
            decimal value = NumberValue;
            // This write isn't wrapped in internalChanged, so TextChanged parses the plain text
            // back into NumberValue.
            this.Text = value.ToString();
        }
    }
}

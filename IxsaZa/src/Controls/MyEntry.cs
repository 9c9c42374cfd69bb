/*
 * Composite input that stacks an EntryValid above a red error label and checks text length against
 * Min and Max, plus an external IsError flag. Text flows both ways: typing in the inner Entry
 * updates Text and raises this control's TextChanged, and a bound Text value is pushed into the
 * inner Entry; each change reruns IsValid. The error label's visibility is bound to the inner
 * Entry's IsValid through the InverseBoolConverter resource, so it shows only while input is
 * invalid.
 */
using DLToolkit.Forms.Controls;
using IxsaZa.Behaviors;
using System;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class MyEntry : StackLayout
    {
        public static readonly BindableProperty WarningTypeProperty = BindableProperty.Create("WarningType", typeof(string), typeof(MyEntry), default(string));
        public string WarningType
        {
            get { return (string)GetValue(WarningTypeProperty); }
            set { SetValue(WarningTypeProperty, value); }
        }

        public static readonly BindableProperty MaxWarningProperty = BindableProperty.Create("MaxWarning", typeof(string), typeof(MyEntry), default(string));
        public string MaxWarning
        {
            get { return (string)GetValue(MaxWarningProperty); }
            set { SetValue(MaxWarningProperty, value); }
        }

        /// <summary>
        /// When false, IsValid skips every check and returns the inner Entry's last IsValid value,
        /// true unless an earlier check set it false.
        /// </summary>
        public static readonly BindableProperty CheckValidProperty = BindableProperty.Create("CheckValid", typeof(bool), typeof(MyEntry), true);
        public bool CheckValid
        {
            get { return (bool)GetValue(CheckValidProperty); }
            set { SetValue(CheckValidProperty, value); }
        }

        public static readonly BindableProperty MinProperty = BindableProperty.Create("Min", typeof(int), typeof(MyEntry), 0);
        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Zero or any negative value means no upper length limit; see IsValid.
        /// </summary>
        public static readonly BindableProperty MaxProperty = BindableProperty.Create("Max", typeof(int), typeof(MyEntry), 0);
        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        static void OnTextChanged(BindableObject bindable, string oldValue, string newValue)
        {
            (bindable as MyEntry)?.TextChanged?.Invoke(bindable, new TextChangedEventArgs(oldValue, newValue));
        }

        /// <summary>
        /// Calling the Text setter here copies a bound value into the inner Entry; SetValue with an
        /// unchanged value does not fire this callback again, so the round trip stops. A null value
        /// returns early, leaving the Entry text and the validation state as they were.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MyEntry), default(string), propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = bindable as MyEntry;
            if (newValue is null)
            {
                return;
            }

            control.Text = newValue?.ToString();
            control.IsValid();
        }, defaultBindingMode: BindingMode.TwoWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set {
                SetValue(TextProperty, value);
                Entry.Text = value;
            }
        }

        /// <summary>
        /// Setting this from outside reruns validation, so an error decided outside the control can
        /// mark the field invalid and show CustomWarning.
        /// </summary>
        public static readonly BindableProperty IsErrorProperty = BindableProperty.Create("IsError", typeof(bool), typeof(MyEntry), default(bool), propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = bindable as MyEntry;
            if (control is null)
            {
                return;
            }
            control.IsValid();

        }, defaultBindingMode: BindingMode.TwoWay);
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public EntryValid Entry;
        readonly Label errorLabel;
        public static readonly BindableProperty CustomWarningProperty = BindableProperty.Create("CustomWarning", typeof(string), typeof(MyEntry), default(string), defaultBindingMode: BindingMode.TwoWay);
        public string CustomWarning
        {
            get { return (string)GetValue(CustomWarningProperty); }
            set { SetValue(CustomWarningProperty, value); }
        }

        public MyEntry()
        {
            Entry = new EntryValid()
            {
                Text = Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Null text is ignored. Writing Text sets the inner Entry to the same string, which
            // raises no further change, and then the outer TextChanged is raised with the Entry's
            // old and new values.
            Entry.TextChanged += (sd, er) =>
            {
                if (er.NewTextValue is null)
                {
                    return;
                }

                Text = er.NewTextValue;
                OnTextChanged(this, er.OldTextValue, er.NewTextValue);
            };

            // On Android the error label is pulled up 7 units toward the Entry; on iOS it is only
            // indented.
            var thickness = new Thickness();
            if (Device.RuntimePlatform == "iOS")
            {
                thickness = new Thickness(5, 0, 0, 0);
            }
            else
            {
                thickness = new Thickness(5, -7, 0, 0);
            }
            errorLabel = new Label()
            {
                TextColor = Color.Red,
                Margin = thickness
            };
            errorLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsValid", mode: BindingMode.TwoWay, converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"], source: Entry));

            Children.Add(Entry);
            Children.Add(errorLabel);
        }

        /// <summary>
        /// Example with Min 3 and Max 10: "ab" (length 2) fails and shows WarningType, 12
        /// characters show MaxWarning, and 5 characters pass unless IsError is true, which shows
        /// CustomWarning. With Max 0 the second test becomes length &gt;= 0, which always holds.
        /// Null text counts as length 0. The label text is not cleared on success; the binding
        /// hides the label instead.
        /// </summary>
        public bool IsValid()
        {
            if (CheckValid)
            {
                var textLenght = Text?.Length ?? 0;
                var IsTextValid = Min <= textLenght && (Max > 0 ? textLenght <= Max : textLenght >= Max);
                Entry.IsValid = IsTextValid && !IsError;
                if (!Entry.IsValid)
                {
                    if (!IsTextValid)
                    {
                        if (textLenght < Min)
                        {
                            errorLabel.Text = WarningType;
                        }
                        else if (textLenght > Max)
                        {
                            errorLabel.Text = MaxWarning;
                        }
                    }

                    if (IsTextValid && IsError)
                    {
                        errorLabel.Text = CustomWarning;
                    }
                }
            }
            return Entry.IsValid;
        }
    }
}

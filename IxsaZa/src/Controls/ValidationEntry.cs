/*
 * Composite input control that stacks an EntryValid above a red error label and checks its text
 * against a list of rule predicates. Typing flows from the inner entry through Entry_TextChanged
 * into the bindable Text. Its change callback writes the value back to the entry and raises
 * TextChanged. Once Validate has run at least once, the callback also re-runs the rules. Validate
 * sets IsValid, which drives both the entry's own valid flag and the error label's visibility.
 */
using System;
using System.Collections.Generic;


using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class ValidationEntry : StackLayout
    {
        public enum ActionType
        {
            Plain,
            Chat,
            Default,
            Email,
            Numeric,
            Telephone,
            Text,
            Url
        }

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ValidationEntry), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ValidationEntry control = bindable as ValidationEntry;
                // Pushing the value back keeps the inner entry in sync when Text is set from a
                // binding. When the change came from typing, the entry already holds this text.
                control.entry.Text = newValue?.ToString();
                control.TextChanged?.Invoke(bindable, new TextChangedEventArgs(oldValue?.ToString(), newValue?.ToString()));
                // Live revalidation starts only after the first explicit Validate call, so the
                // error label stays hidden while the user is still filling the field in.
                if (control.validated)
                {
                    control.Validate();
                }
            });

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(KeyboardType), typeof(ActionType), typeof(ValidationEntry), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue == null)
                {
                    return;
                }

                EntryValid entry = (bindable as ValidationEntry).entry;
                // Maps the control's own ActionType onto the matching Xamarin.Forms Keyboard of
                // the inner entry.
                if (newValue is ActionType)
                {
                    switch ((ActionType)newValue)
                    {
                        case ActionType.Plain:
                            entry.Keyboard = Keyboard.Plain;
                            break;
                        case ActionType.Chat:
                            entry.Keyboard = Keyboard.Chat;
                            break;
                        case ActionType.Default:
                            entry.Keyboard = Keyboard.Default;
                            break;
                        case ActionType.Email:
                            entry.Keyboard = Keyboard.Email;
                            break;
                        case ActionType.Numeric:
                            entry.Keyboard = Keyboard.Numeric;
                            break;
                        case ActionType.Telephone:
                            entry.Keyboard = Keyboard.Telephone;
                            break;
                        case ActionType.Text:
                            entry.Keyboard = Keyboard.Text;
                            break;
                        case ActionType.Url:
                            entry.Keyboard = Keyboard.Url;
                            break;
                    }
                }
            });

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(ValidationEntry), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ValidationEntry control = bindable as ValidationEntry;
                control.errorLabel.Text = newValue?.ToString();
            });

        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(ValidationEntry), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue == null)
                {
                    return;
                }

                ValidationEntry control = bindable as ValidationEntry;
                // The length limit is enforced by the inner entry itself, not by the validation
                // rules.
                control.entry.MaxLength = (int)newValue;
            });


        private readonly Label errorLabel;
        private readonly EntryValid entry;

        /// <summary>
        /// Set by the first Validate call and never cleared; from then on every text change
        /// revalidates.
        /// </summary>
        private bool validated = false;
        private bool isValid;

        /// <summary>
        /// Public delegate field raised from the Text property callback with the old and new
        /// strings, for both typed and bound changes.
        /// </summary>
        public EventHandler<TextChangedEventArgs> TextChanged;

        public ValidationEntry()
        {
            this.entry = new EntryValid();
            // Forwards each edit of the inner entry into the bindable Text property, which is what
            // updates bindings and triggers revalidation.
            this.entry.TextChanged += this.Entry_TextChanged;

            this.errorLabel = new Label()
            {
                TextColor = Color.Red,
                IsVisible = false,
                Margin = new Thickness(2, 0, 0, 0)
            };

            Rules = new List<ValidationRule>();
            
            this.Spacing = 0;
            this.Padding = 0;

            this.Children.Add(entry);
            this.Children.Add(errorLabel);
        }

        public List<ValidationRule> Rules { get; set; }
        public bool IsValid
        {
            get
            {
                return isValid;
            }

            set
            {
                isValid = value;
                entry.IsValid = isValid;
                // The error label is shown exactly when the control is invalid. Its text comes
                // from ErrorText, either through the property callback or through Validate.
                errorLabel.IsVisible = !isValid;

                // Raised by hand because IsValid is a plain property rather than a bindable one,
                // so bindings on it update only through this notification.
                OnPropertyChanged("IsValid");
            }
        }

        public string Text
        {
            get
            {
                return GetValue(TextProperty)?.ToString();
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        public ActionType KeyboardType
        {
            get
            {
                return (ActionType)GetValue(KeyboardProperty);
            }
            set
            {
                SetValue(KeyboardProperty, value);
            }
        }

        public string ErrorText
        {
            get
            {
                return GetValue(ErrorTextProperty)?.ToString();
            }
            set
            {
                SetValue(ErrorTextProperty, value);
            }
        }

        public int MaxLength
        {
            get
            {
                return (int)GetValue(MaxLengthProperty);
            }
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Text = e.NewTextValue;
        }

        /// <summary>
        /// Runs the rules in list order and stops at the first one that returns false, setting
        /// IsValid to false and returning false. Each passing rule sets IsValid to true along the
        /// way. Example: with rules "non-empty" and "at least three characters", "ab" passes the
        /// first, fails the second and returns false. With an empty Rules list it returns true
        /// without touching IsValid.
        /// </summary>
        public bool Validate()
        {
            validated = true;

            foreach (ValidationRule rule in Rules)
            {
                bool task = rule.Rule(this.Text);
                if (!task)
                {
                    // Whichever rule fails, the label shows the control's single ErrorText.
                    this.errorLabel.Text = ErrorText;
                    IsValid = task;

                    return false;
                }
                else
                {
                    IsValid = task;
                }
            }
            return true;
        }
    }
}

/*
 * Shows one row for a sync job: a name label, an optional "N to sync" count, and a status icon on
 * the right. The icon is a spinner, a success image or a fail image. Three bindable properties
 * drive the row. SyncCount adds or removes the count label and changes the name's column span.
 * SyncName sets the name text. Status goes through InitStatus to switch the icons. Tapping the row
 * shows the Error text in an alert, but only while the fail image is visible.
 */
using IxsaZa.Globals;
using IxsaZa.Models;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class SyncFrame : Frame
    {
        public static readonly BindableProperty SyncCountProperty =
            BindableProperty.Create("SyncCount", typeof(string), typeof(SyncFrame), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                SyncFrame syncFrame = bindable as SyncFrame;

                // An empty or blank count removes the count label, and the name spans columns 0
                // and 1 to take its space.
                if (string.IsNullOrWhiteSpace(((string)newValue)))
                {
                    syncFrame.grid.Children.Remove(syncFrame.lblSyncCount);
                    Grid.SetColumnSpan(syncFrame.lblFrame, 2);
                }
                else
                {
                    // A count such as "5" puts the count label in column 1, shrinks the name to
                    // column 0, and shows "5 to sync".
                    syncFrame.grid.Children.Add(syncFrame.lblSyncCount, 1, 0);
                    Grid.SetColumnSpan(syncFrame.lblFrame, 1);
                    syncFrame.lblSyncCount.Text = $"{newValue} to sync";
                }
            });

        public static readonly BindableProperty NameProperty =
            BindableProperty.Create("SyncName", typeof(string), typeof(SyncFrame), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                SyncFrame syncFrame = bindable as SyncFrame;
                syncFrame.lblFrame.Text = (string)newValue;
            });

        /// <summary>
        /// The default is None, so constructing the control does not call InitStatus; the images
        /// start hidden and the spinner starts stopped.
        /// </summary>
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create("Status", typeof(Status), typeof(SyncFrame), Status.None, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                SyncFrame syncFrame = bindable as SyncFrame;
                syncFrame.InitStatus((Status)newValue);
            }
        );

        ActivityIndicator activityIndicator;
        Image imgSuccess;
        Image imgFail;

        Label lblFrame;
        Label lblSyncCount;

        Grid grid;

        /// <summary>
        /// Stays true while the alert is awaited, so taps made during that time are ignored and
        /// alerts don't stack.
        /// </summary>
        bool IsTappedFrame;
        string error;
        /// <summary>
        /// A plain property, not a BindableProperty, that raises PropertyChanged. The tap handler
        /// reads it.
        /// </summary>
        public string Error
        {
            get => error; set
            {
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public string SyncCount
        {
            get => (string)GetValue(SyncCountProperty);
            set => SetValue(SyncCountProperty, value);
        }

        public string SyncName
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public Status Status
        {
            get => (Status)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public SyncFrame()
        {
            grid = new Grid { Padding = 10 };
            // The columns are: name (star width), count (130 units) and status icon (star width).
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 130 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            lblFrame = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            lblSyncCount = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Needs the application resources to hold a ColorPrimary entry; the indexer fails
            // without one.
            activityIndicator = new ActivityIndicator { Color = (Color)Application.Current.Resources["ColorPrimary"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, HeightRequest = 35, WidthRequest = 35, Margin = 0 };
            imgSuccess = new Image
            {
                Source = "success.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                WidthRequest = 35,
                IsVisible = false
            };

            imgFail = new Image
            {
                Source = "fail.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                WidthRequest = 35,
                IsVisible = false
            };

            grid.Children.Add(lblFrame, 0, 0);
            Grid.SetColumnSpan(lblFrame, 2);

            // All three status views share column 2. InitStatus controls which one is seen.
            grid.Children.Add(activityIndicator, 2, 0);
            grid.Children.Add(imgSuccess, 2, 0);
            grid.Children.Add(imgFail, 2, 0);

            Content = grid;
            Padding = 0;

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                if (IsTappedFrame)
                {
                    return;
                }

                IsTappedFrame = true;

                // An alert appears only when the fail image is visible and an error text is set.
                // Other taps do nothing.
                if (imgFail.IsVisible && !string.IsNullOrWhiteSpace(Error))
                {
                    await Functions.DisplayAlert(Error);
                }

                IsTappedFrame = false;
            };

            GestureRecognizers.Add(tapGestureRecognizer);
        }

        void InitStatus(Status status)
        {
            // Success and Fail only show their image; they neither stop the spinner nor hide the
            // other image. NotRunning only stops the spinner. Running clears both images before
            // spinning, and None resets everything. So a typical sequence is Running, then
            // NotRunning, then Success or Fail.
            switch (status)
            {
                case Status.Success:
                    imgSuccess.IsVisible = true;
                    break;
                case Status.Fail:
                    imgFail.IsVisible = true;
                    break;
                case Status.Running:
                    imgSuccess.IsVisible = false;
                    imgFail.IsVisible = false;
                    activityIndicator.IsRunning = true;
                    break;
                case Status.NotRunning:
                    activityIndicator.IsRunning = false;
                    break;
                case Status.None:
                    imgSuccess.IsVisible = false;
                    imgFail.IsVisible = false;
                    activityIndicator.IsRunning = false;
                    break;
            }
        }
    }
}

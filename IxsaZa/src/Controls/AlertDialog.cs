/*
 * Builds Rg.Plugins.Popup dialogs in code: a text prompt whose answer comes back as a
 * Task<string>, and a loading indicator that is shown and hidden by separate calls. ShowInput
 * stores a new TaskCompletionSource in the static tcs. It pushes the popup without awaiting it and
 * returns the task at once. The OK, Cancel and background-click handlers complete that task later.
 * A null result means the prompt was cancelled or validation returned null; otherwise the result
 * is the entry text. HideLoading pops whichever popup is on top.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using P = IxsaZa.Resources.AppResources;
namespace IxsaZa.Controls
{
	public class AlertDialog
	{
		/// <summary>
		/// Shared by all calls, and each ShowInput replaces it; the handlers read the field when
		/// they run, so they complete whichever prompt's task is current at that moment.
		/// </summary>
		public static TaskCompletionSource<string> tcs;

		public static Task<string> ShowInput(string title, string text = "", bool cancelable = true, Func<string, Models.Validity> validation = null, string validateText = null, bool ispassword = false)
		{
			tcs = new TaskCompletionSource<string>();
			Label lblTitle = new Label()
			{
				Text = title,
				HorizontalOptions = LayoutOptions.Center,
				FontAttributes = FontAttributes.Bold
			};
			Entry txtInput = new Entry()
			{
				Text = text,
				WidthRequest = 200,
				IsPassword = ispassword
			};
			Label lblErr = new Label()
			{
				HorizontalOptions = LayoutOptions.Center,
				IsVisible = false,
				TextColor = Color.Red
			};
			MyButton btnCancel = new MyButton()
			{
				Text = P.Cancel,
				TextColor = Color.White,
				BackgroundColor = Color.DarkGray,
				WidthRequest = 100,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 40

			};
			// Pops the popup first, then completes with null to signal cancellation.
			btnCancel.Clicked += async (s, e) =>
			{
				await PopupNavigation.Instance.PopAsync();
				tcs.SetResult(null);
			};
			MyButton btnOk = new MyButton()
			{
				Text = P.OK,
				WidthRequest = 100,
				TextColor = Color.White,
				BackgroundColor = (Color)Application.Current.Resources["ColorPrimary"],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 40
			};
			btnOk.Clicked += async (s, e) =>
			{
				if (validation != null)
				{
					// While validation runs, OK is disabled and the error is hidden; if
					// validateText is given, it replaces the OK caption and Cancel is hidden.
					Action uiValid = () =>
					{
						if (validateText != null)
						{
							btnOk.Text = validateText;
							btnCancel.IsVisible = false;
						}
						btnOk.IsEnabled = false;
						lblErr.IsVisible = false;
					};
					Device.BeginInvokeOnMainThread(uiValid);
					// The delay lets the queued main-thread update take effect before validation
					// runs; iOS waits 300 ms and other platforms 100 ms.
					if (Device.RuntimePlatform == Device.iOS)
					{
						await Task.Delay(300);
					}
					else
					{
						await Task.Delay(100);
					}
					var valid = validation(txtInput.Text);
					// A null Validity closes the dialog and resolves to null, the same as Cancel.
					if (valid == null)
					{
						await PopupNavigation.Instance.PopAsync();
						tcs.TrySetResult(null);
						return;
					}
					Action uiUnValid = () =>
					{
						if (validateText != null)
						{
							btnOk.Text = P.OK;
							btnCancel.IsVisible = true;
						}
						btnOk.IsEnabled = true;
					};
					Device.BeginInvokeOnMainThread(uiUnValid);
					// An invalid answer keeps the dialog open, refocuses the entry and shows
					// errMsg; the user can retry because OK was re-enabled just above.
					if (!valid.isValid)
					{
						txtInput.Focus();
						lblErr.IsVisible = true;
						lblErr.Text = valid.errMsg;
						return;
					}
					else
					{
						lblErr.Text = "";
						lblErr.IsVisible = false;
					}
				}
				// Disabled before popping, so a second tap is ignored while the popup closes.
				btnOk.IsEnabled = false;
				await PopupNavigation.Instance.PopAsync();
				tcs.SetResult(txtInput.Text);
			};
			StackLayout buttons = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					btnOk
				}
			};
			// Cancel is added only when cancelable, and at index 0 so it sits left of OK.
			if (cancelable)
			{
				buttons.Children.Insert(0, btnCancel);
			}
			Frame frame = new Frame()
			{
				Content = new StackLayout()
				{
					Orientation = StackOrientation.Vertical,
					Children =
					{
						lblTitle,
						txtInput,
						lblErr,
						buttons
					}
				},
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				Padding = new Thickness(10),
				CornerRadius = 5
			};
			Popup popup = new Popup(cancelable)
			{
				Content = frame,
				CloseWhenBackgroundIsClicked = cancelable
			};
			// Focuses the entry after an 80 ms wait once the popup appears.
			popup.Appearing += async (s, e) =>
			{
				await Task.Delay(80);
				txtInput.Focus();
			};
			popup.Disappearing += (s, e) =>
			{
			};
			// Only completes the task with null; closing the popup is left to
			// CloseWhenBackgroundIsClicked.
			popup.BackgroundClicked += (s, e) =>
			{
				if (!cancelable)
				{
					return;
				}
				tcs.TrySetResult(null);
			};
			_ = PopupNavigation.Instance.PushAsync(popup);

			return tcs.Task;
		}

		public static async Task ShowLoading(string text = "")
		{
			ActivityIndicator loading = new ActivityIndicator()
			{
				IsRunning = true
			};
			Label label = new Label()
			{
				Text = text,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};
			Frame frame = new Frame()
			{
				Content = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						loading,
						label
					}
				},
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				Padding = new Thickness(10),
				CornerRadius = 5
			};
			Popup popup = new Popup(false)
			{
				Content = frame,
				CloseWhenBackgroundIsClicked = false
			};
			popup.Disappearing += (s, e) =>
			{
			};
			await PopupNavigation.Instance.PushAsync(popup);
		}

		public static async Task HideLoading()
		{
			if (PopupNavigation.Instance.PopupStack.Count > 0)
			{
				await PopupNavigation.Instance.PopAsync();
			}
		}
	}
}

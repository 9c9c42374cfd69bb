using IxsaZa.Models;
using IxsaZa.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    public partial class PaymentDetail : PopupPage
    {
      
    }
}

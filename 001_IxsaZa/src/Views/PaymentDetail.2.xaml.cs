using IxsaZa.Manager;
using IxsaZa.Models;
using IxsaZa.Models.Entity;
using IxsaZa.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentDetail : PopupPage
    {
      
    }
}

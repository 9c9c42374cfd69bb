/*
 * An Entry whose constructor applies the application's CustomEntryFont style resource.
 */
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
            Style = (Style)Application.Current.Resources["CustomEntryFont"];
        }       
    }
}

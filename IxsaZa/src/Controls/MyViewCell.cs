/*
 * ViewCell subclass whose empty constructor adds nothing to the base cell.
 */
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class MyViewCell : ViewCell
    {
        public MyViewCell()
        {

        }
    }
}

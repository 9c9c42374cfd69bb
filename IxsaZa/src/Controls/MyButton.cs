/*
 * Button subclass with an empty constructor and no members of its own.
 */
using IxsaZa.Behaviors;
using Xamarin.Forms;

namespace IxsaZa.Controls
{
    public class MyButton: Button
    {
        public MyButton()
        {
        }
    }
}

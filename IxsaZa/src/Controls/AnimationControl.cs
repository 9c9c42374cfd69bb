/*
 * Enumerations for a scrolling panel's state and the direction it moves.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxsaZa.Controls
{
    public enum ScrollState
    {
        Closed,
        Opened,
        Moving
    }

    public enum ScrollDirection
    {
        Close,
        Open
    }
}

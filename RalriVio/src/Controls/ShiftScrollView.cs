/*
 * Open/close direction and opened, closed or moving state values for a shifting scroll view.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public enum ScrollDirection
    {
        Open = 1,
        Close = 0
    }

    public enum ScrollState
    {
        Opened = 1,
        Closed = 0,
        Moving = 2,
    }
}

/*
 * Declares a ViewCell subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyViewCell : ViewCell
    {

    }
}

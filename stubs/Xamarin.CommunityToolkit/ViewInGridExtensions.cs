// Stand-in for Xamarin.CommunityToolkit.Markup's grid extension Column (package Xamarin.CommunityToolkit.Markup,
// not served): places a view in a grid column in code and hands the view back for chaining.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class ViewInGridExtensions
    {
        public static TView Column<TView>(this TView view, int column) where TView : View
        {
            Grid.SetColumn(view, column);
            return view;
        }
    }
}

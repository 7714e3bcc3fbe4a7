// Stand-in for Xamarin.CommunityToolkit.Markup's Effects extension (package Xamarin.CommunityToolkit.Markup,
// not served): attaches effects to an element in code and hands the element back for chaining.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class ElementExtensions
    {
        public static TElement Effects<TElement>(this TElement element, params Effect[] effects) where TElement : Element
        {
            foreach (var effect in effects)
                element.Effects.Add(effect);
            return element;
        }
    }
}

// Stand-in for Xamarin.CommunityToolkit.Markup's Bind extension (package Xamarin.CommunityToolkit.Markup,
// not served): binds a property in code and hands the view back for chaining.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class BindableObjectExtensions
    {
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty,
            string path = ".", BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null,
            object targetNullValue = null, object fallbackValue = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source)
            {
                TargetNullValue = targetNullValue,
                FallbackValue = fallbackValue
            });
            return bindable;
        }
    }
}

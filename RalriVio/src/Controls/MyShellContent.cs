/*
 * Adds two bindable settings to a Shell content item: a flag for showing a badge and a decimal
 * badge count. Both are one-way stored values that nothing in this class reads.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyShellContent : ShellContent
    {
        #region Bindable Properties
        public static readonly BindableProperty IsShowDashProperty =
            BindableProperty.Create(
                propertyName: nameof(IsShowBadge),
                returnType: typeof(bool),
                declaringType: typeof(MyShellContent),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// This is an alias, not a second registration. Both fields hold the one property
        /// registered under the name IsShowBadge, and the IsShowBadge accessors use it.
        /// </summary>
        public static readonly BindableProperty IsShowBadgeProperty = IsShowDashProperty;
        public bool IsShowBadge
        {
            get { return (bool)GetValue(IsShowDashProperty); }
            set { SetValue(IsShowDashProperty, value); }
        }

        public static readonly BindableProperty BadgeCountProperty =
            BindableProperty.Create(
                propertyName: nameof(BadgeCount),
                returnType: typeof(decimal),
                declaringType: typeof(MyShellContent),
                defaultValue: decimal.Zero,
                defaultBindingMode: BindingMode.OneWay);
        public decimal BadgeCount
        {
            get { return (decimal)GetValue(BadgeCountProperty); }
            set { SetValue(BadgeCountProperty, value); }
        }
        #endregion
    }
}

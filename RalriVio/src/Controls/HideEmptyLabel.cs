/*
 * A label that starts hidden, gets its show and hide logic from HideEmptyLabelBehavior and takes
 * the shared "CustomLabelFont" style. It exposes two one-way flags: IsShowDash, false by default,
 * and IsControlVisible, true by default.
 */
using RalriVio.Behaviors;
using RalriVio.Helpers;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class HideEmptyLabel : Label
    {
        public static readonly BindableProperty IsShowDashProperty =
           BindableProperty.Create(nameof(IsShowDash), typeof(bool), typeof(HideEmptyLabel), false, BindingMode.OneWay);

        public bool IsShowDash
        {
            get { return (bool)GetValue(IsShowDashProperty); }
            set { SetValue(IsShowDashProperty, value); }
        }

        public static readonly BindableProperty IsControlVisibleProperty =
          BindableProperty.Create(nameof(IsControlVisible), typeof(bool), typeof(HideEmptyLabel), true, BindingMode.OneWay);

        public bool IsControlVisible
        {
            get { return (bool)GetValue(IsControlVisibleProperty); }
            set { SetValue(IsControlVisibleProperty, value); }
        }

        public HideEmptyLabel()
        {
            // The label begins hidden, so it shows only once the attached behavior makes it
            // visible.
            IsVisible = false;
            Behaviors.Add(new HideEmptyLabelBehavior());
            Style = (Style)Application.Current.Resources["CustomLabelFont"];
        }

    }
}

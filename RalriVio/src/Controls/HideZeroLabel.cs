/*
 * A label that gets its show and hide logic from HideZeroLabelBehavior and its style from the
 * shared "CustomLabelFont" resource.
 */
using RalriVio.Behaviors;
using RalriVio.Helpers;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class HideZeroLabel : Label
    {
        
        public HideZeroLabel()
        {
            Behaviors.Add(new HideZeroLabelBehavior());
            Style = (Style)Application.Current.Resources["CustomLabelFont"];
        }

    }
}

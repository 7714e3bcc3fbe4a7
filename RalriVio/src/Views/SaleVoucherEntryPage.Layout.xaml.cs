/*
 * Adds grid rows and columns in code: gLayout gets two cells side by side, gTabMobile five columns
 * and gTabTablet six rows, each with its fourth slot taken from a field.
 */
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        private void InitializeLayout()
        {
            gLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            gLayout.ColumnDefinitions.Add(cold);
            gLayout.ColumnDefinitions.Add(itemcold);

            // Children.Add takes column then row, so fVdetail fills column 0 and slItems column 1.
            gLayout.Children.Add(fVdetail, 0, 0);

            gLayout.Children.Add(slItems, 1, 0);

            gTabMobile.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gTabMobile.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gTabMobile.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Because tasktab_cold is a field, it can be resized later, while the star columns
            // split the leftover width equally.
            gTabMobile.ColumnDefinitions.Add(tasktab_cold);
            gTabMobile.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });



            gTabTablet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gTabTablet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gTabTablet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star rows 0 and 5 get equal heights, framing rows 1 to 4.
            gTabTablet.RowDefinitions.Add(tasktab_row);
            gTabTablet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gTabTablet.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        }
    }
}

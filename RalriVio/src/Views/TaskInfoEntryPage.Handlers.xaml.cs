/*
 * Event handlers for a task entry page. They guard deletion with the shared isBusy flag and show
 * any failure in an error dialog. They keep the user picker's text in step with its selection and
 * size option layouts to half or full width. Tapping for details builds the header and body before
 * widening the body. They also copy the checked radio button's value into TaskInfo.status,
 * updating DataStatusList flags, and copy the chosen customer's id onto TaskInfo.
 */
using RalriVio.Controls;
using RalriVio.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class TaskInfoEntryPage : ContentPage
    {
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            // isBusy ignores repeat taps while a Delete is still running; the finally block clears
            // it even when Delete throws.
            if (isBusy)
                return;

            isBusy = true;

            try
            {
                await Delete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
            finally
            {
                isBusy = false;
            }
        }

        private void ppUser_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedItem = ppUser.SelectedItem as UserSync;
            // Text reads "userid , username"; a null or non-UserSync selection leaves the current
            // text unchanged.
            if (selectedItem != null)
                ppUser.Text = $"{selectedItem.userid} , {selectedItem.username}";
        }

        private void ppUser_PopupClosed(object sender, EventArgs e)
        {
            var selectedItem = ppUser.SelectedItem as UserSync;
            if (selectedItem != null)
                ppUser.Text = $"{selectedItem.userid} , {selectedItem.username}";
        }

        private void StackLayout_SizeChanged(object sender, EventArgs e)
        {
            StackLayout stackLayout = sender as StackLayout;
            if (stackLayout != null)
            {
                // At 400 or wider each layout takes half the width (800 gives 400); below that it
                // takes the full width.
                if (flOptionValue.Width >= 400)
                    stackLayout.WidthRequest = flOptionValue.Width / 2;
                else
                    stackLayout.WidthRequest = flOptionValue.Width;
            }
        }

        private async void ViewDetails_Tapped(object sender, EventArgs e)
        {
            InitializeHeader();
            InitializeBody();

            slViewDetails.IsVisible = false;
            await Task.Delay(100);
            bodyLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            bodyLayout.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                // The button being unchecked also raises this event with Value false, which is
                // ignored.
                if (e.Value == true)
                {
                    TaskInfo.status = radioButton.Value.ToString();
                    if (!string.IsNullOrWhiteSpace(TaskInfo.status))
                    {
                        // Marks entries whose id equals the new status and clears every other
                        // entry's flag.
                        foreach (var status in DataStatusList)
                        {
                            if (status.id == TaskInfo.status)
                                status.isselected = true;
                            else
                                status.isselected = false;
                        }
                    }
                }
            }
        }

        private void ppCustomer_SelectedCustomerChanged(object sender, EventArgs e)
        {
            // With no customer selected, customerid becomes null instead of throwing.
            this.TaskInfo.customerid = this.TaskInfo.sale_customer?.customerid;
        }
    }
}

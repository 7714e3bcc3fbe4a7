/*
 * Shows the chosen customer as text inside a ClearEntryLayout and lets the user change it through
 * a dialog. A tap on the entry opens CustomerChooseDialog with the four behaviour flags, and a tap
 * on the clear button empties the selection. Either path writes SelectedCustomer and then raises
 * SelectedCustomerChanged. Writing SelectedCustomer, from a tap or from a binding, runs the
 * property-changed callback that rebuilds the displayed text, so the text follows the bound value.
 */
using System;
using RalriVio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace RalriVio.Controls
{
    public class CustomerPicker : StackLayout
    {
        /// <summary>
        /// Child control created in the constructor. The bindable-property callbacks and the
        /// IsClearButtonVisible setter write straight into it.
        /// </summary>
        public readonly ClearEntryLayout clearEntryLayout;

        /// <summary>
        /// Forwards each new placeholder string to the inner layout. Nothing is read back from it.
        /// </summary>
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(CustomerPicker), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var customPickerEntry = bindable as CustomerPicker;
            if (customPickerEntry != null)
            {
                customPickerEntry.clearEntryLayout.PlaceHolder = (string)newValue;
            }
        });
        /// <summary>
        /// Two-way, so a choice made in the dialog flows back to the bound source. Only a
        /// SaleCustomer produces text: the ref id, then ", name" when the name isn't blank. For
        /// example, ref id C01 with name Ann shows "C01, Ann", and a blank name shows just "C01".
        /// Null or any other type clears the text.
        /// </summary>
        public static readonly BindableProperty SelectedCustomerProperty = BindableProperty.Create(nameof(SelectedCustomer), typeof(object), typeof(CustomerPicker), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var entryCustomerPicker = bindable as CustomerPicker;
            if (entryCustomerPicker != null)
            {
                if (newValue is SaleCustomer customer)
                {
                    if (customer != null)
                    {
                        entryCustomerPicker.clearEntryLayout.Text = customer.customer_ref_id + (string.IsNullOrWhiteSpace(customer.name) ? "" : ", " + customer.name);
                    }
                    else
                    {
                        entryCustomerPicker.clearEntryLayout.Text = "";
                    }
                }
                else
                {
                    entryCustomerPicker.clearEntryLayout.Text = "";
                }
            }
        });
        /// <summary>
        /// Plain fields that are read when the dialog is opened, so a change takes effect on the
        /// next tap. They are passed to CustomerChooseDialog.ChooseCustomerData and not used
        /// anywhere else here.
        /// </summary>
        private bool _IsNullable;
        private bool _IsSelectableAll;
        private bool _IsEnableToAddCustomer;
        private bool _IsFiterableConsignCustomer;
        private bool _IsClearButtonVisible;

        public bool IsNullable
        {
            get => _IsNullable;
            set
            {
                _IsNullable = value;
                OnPropertyChanged(nameof(IsNullable));
            }
        }
        public bool IsSelectableAll
        {
            get => _IsSelectableAll;
            set
            {
                _IsSelectableAll = value;
                OnPropertyChanged(nameof(IsSelectableAll));
            }
        }
        public bool IsEnableToAddCustomer
        {
            get => _IsEnableToAddCustomer;
            set
            {
                _IsEnableToAddCustomer = value;
                OnPropertyChanged(nameof(IsEnableToAddCustomer));
            }
        }
        public bool IsFiterableConsignCustomer
        {
            get => _IsFiterableConsignCustomer;
            set
            {
                _IsFiterableConsignCustomer = value;
                OnPropertyChanged(nameof(IsFiterableConsignCustomer));
            }
        }
        public bool IsClearButtonVisible
        {
            get
            {
                return _IsClearButtonVisible;
            }
            set
            {
                // Stored here and also pushed to the inner layout, whose own flag the constructor
                // starts at false.
                _IsClearButtonVisible = value;
                if (clearEntryLayout != null)
                {
                    clearEntryLayout.IsClearButtonVisible = _IsClearButtonVisible;
                }
                OnPropertyChanged(nameof(IsClearButtonVisible));
            }
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        public object SelectedCustomer
        {
            get => GetValue(SelectedCustomerProperty);
            set => SetValue(SelectedCustomerProperty, value);
        }

        /// <summary>
        /// Raised after a tap has written SelectedCustomer, not when a binding changes the value.
        /// </summary>
        public event EventHandler<EventArgs> SelectedCustomerChanged;

        public CustomerPicker()
        {
            clearEntryLayout = new ClearEntryLayout
            {
                IsClearButtonVisible = false,
            };
            // Default means the entry itself was tapped. A null result from the dialog leaves the
            // current selection alone and raises no event.
            clearEntryLayout.TouchAction += async (action) =>
            {
                if (action == ClearEntryLayout.ActionType.Default)
                {
                    var customer = await CustomerChooseDialog.ChooseCustomerData(IsEnableToAddCustomer, IsSelectableAll, IsFiterableConsignCustomer, IsNullable);
                    if (customer != null)
                    {
                        SelectedCustomer = customer;
                        SelectedCustomerChanged?.Invoke(this, new EventArgs());
                    }
                }
                else if (action == ClearEntryLayout.ActionType.Clear)
                {
                    // Clearing goes through SelectedCustomer, so the callback empties the text and
                    // a two-way binding receives null.
                    SelectedCustomer = null;
                    SelectedCustomerChanged?.Invoke(this, new EventArgs());
                }
            };
            Children.Add(clearEntryLayout);
        }

        /// <summary>
        /// Same steps as the Default branch of TouchAction: it opens the dialog with the current
        /// flags, and only a non-null choice replaces the selection and raises
        /// SelectedCustomerChanged.
        /// </summary>
        private async void Entry_Tapped(object sender, EventArgs e)
        {
            var customer = await CustomerChooseDialog.ChooseCustomerData(IsEnableToAddCustomer, IsSelectableAll, IsFiterableConsignCustomer, IsNullable);
            if (customer != null)
            {
                SelectedCustomer = customer;
                SelectedCustomerChanged?.Invoke(this, new EventArgs());
            }
        }

    }
}

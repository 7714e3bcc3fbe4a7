/*
 * Shows the chosen supplier in a read-only text box and lets the user pick another through a
 * dialog. A transparent layer in the same grid cell as the box catches taps, awaits the supplier
 * dialog, stores a non-null result in SelectedSupplier and then raises SelectedSupplierChanged.
 * Storing the value runs the bindable property's change callback, which rewrites the box text, so
 * the text is already updated when subscribers hear of the change. PlaceHolder is copied into the
 * box the same way.
 */
using RalriVio.Models;
using System;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class SupplierPicker : StackLayout
    {
        /// <summary>
        /// Read-only so typing never changes it; its text is written only by the SelectedSupplier
        /// change callback.
        /// </summary>
        public readonly Entry entry;

        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(
            propertyName: "PlaceHolder",
            returnType: typeof(string),
            declaringType: typeof(SupplierPicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is SupplierPicker view)
                {
                    view.entry.Placeholder = (string)newValue;
                }
            }
        );

        /// <summary>
        /// The value is typed as object, and only PurchaseSupplier values change the text. For
        /// supplier_ref_id "S7" and name "North" the box shows "S7, North"; with a blank name it
        /// shows just "S7". Null or a value of another type fails the type test and leaves the
        /// previous text in place.
        /// </summary>
        public static readonly BindableProperty SelectedCustomerProperty = BindableProperty.Create(
            propertyName: "SelectedSupplier",
            returnType: typeof(object),
            declaringType: typeof(SupplierPicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is SupplierPicker view)
                {
                    if (newValue is PurchaseSupplier customerInfo)
                    {
                        if (customerInfo != null)
                            view.entry.Text = $"{ customerInfo.supplier_ref_id }{(string.IsNullOrWhiteSpace(customerInfo.name) ? "" : $", { customerInfo .name}" )}";
                        else
                            view.entry.Text = "";
                    }
                }
            }
        );

        public event EventHandler<EventArgs> SelectedSupplierChanged;

        /// <summary>
        /// Plain field passed to the dialog on each tap, so a change takes effect on the next tap.
        /// </summary>
        private bool _IsSelectableAll;

        public bool IsSelectableAll
        {
            get
            {
                return _IsSelectableAll;
            }
            set
            {
                _IsSelectableAll = value;
                OnPropertyChanged(nameof(IsSelectableAll));
            }
        }

        public string PlaceHolder
        {
            get
            {
                return (string)GetValue(PlaceHolderProperty);
            }
            set
            {
                SetValue(PlaceHolderProperty, value);
            }
        }

        public object SelectedSupplier
        {
            get
            {
                return GetValue(SelectedCustomerProperty);
            }
            set
            {
                SetValue(SelectedCustomerProperty, value);
            }
        }

        public SupplierPicker()
        {
            entry = new Entry
            {
                IsReadOnly = true
            };

            StackLayout entryStack = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                IsClippedToBounds = true,
                Children =
                {
                    entry
                }
            };
            
            // Added after entryStack in the same grid cell, so it sits on top and receives the
            // taps instead of the entry.
            StackLayout stackTap = new StackLayout { BackgroundColor = Color.Transparent};
            
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Entry_Tapped;
            stackTap.GestureRecognizers.Add(tapGesture);

            Grid grid = new Grid
            {
                Children =
                {
                    entryStack,
                    stackTap
                }
            };
            Children.Add(grid);
        }

        /// <summary>
        /// A null result from the dialog leaves the selection untouched and raises no event.
        /// </summary>
        private async void Entry_Tapped(object sender, EventArgs e)
        {
            var supplierVar = await SupplierChooseDialog.ChooseSupplierData(false, IsSelectableAll);

            if (supplierVar != null)
            {
                // Set before the event fires so handlers that read SelectedSupplier see the new
                // value and the updated text.
                SelectedSupplier = supplierVar;
                SelectedSupplierChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}

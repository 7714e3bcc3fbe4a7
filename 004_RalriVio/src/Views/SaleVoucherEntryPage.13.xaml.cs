using System;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage
    {

        #region popup select saleperson
        private async void popup_select_saleperson()
        {
            RalriVio.Controls.PopupPicker ppSalePerson = new RalriVio.Controls.PopupPicker();
            ppSalePerson.IsShort = false;
            ppSalePerson.PageTitle = "Select Sale Person";
            ppSalePerson.ItemSource = App.saleperson;
            ppSalePerson.CustomItemTemplate = SalePersonTemplate;
            ppSalePerson.SelectedItemChanged += (sd, er) =>
            {
                RalriVio.Models.SalePerson sp = ppSalePerson.SelectedItem as Models.SalePerson;
                if (sp != null)
                {
                    ppSalePerson.Text = GenerateSaPerData(sp);
                }
            };
            // Only this handler marks the voucher as changed. SelectedItemChanged above just
            // refreshes the shown text.
            ppSalePerson.SelectionChanged += (sd, er) =>
            {
                IsVoucherDataChange = true;
                RalriVio.Models.SalePerson sp = ppSalePerson.SelectedItem as Models.SalePerson;
                if (sp != null)
                {
                    ppSalePerson.Text = GenerateSaPerData(sp);
                }
                // The cast needs VoucherObj.sale_person and its salepersonid to be non-null, or it
                // throws. The id comes from the voucher's sale_person, not from the item picked
                // above.
                VoucherObj.salepersonid = (Guid)VoucherObj.sale_person.salepersonid;
            };

            ppSalePerson.Done += async (sd, er) =>
            {
                await OpenOptionPopup();
            };

            var parentValues = new object[] { ppSalePerson };
            // This relies on the page root being named "this" in XAML. If it is not, root is null
            // and SetBinding throws.
            var root = this.FindByName<SaleVoucherEntryPage>("this");
            // The title joins the picker's BindingContext Text and Group1Description through the
            // concatenation converter. The picker is passed as the parameter as well.
            root.SetBinding(ContentPage.TitleProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding { Path = "BindingContext.Text", Source = ppSalePerson },
                    new Binding { Path = "BindingContext.Group1Description", Source = ppSalePerson }
                },
                Converter = new RalriVio.Controls.GeneralStringConcatenationConverter(),
                ConverterParameter = parentValues
            });

            // Any property change on the picker replaces the title binding with a new
            // MultiBinding. The converter parameter then carries the current picker instance.
            ppSalePerson.PropertyChanged += delegate
            {
                parentValues = new object[] { ppSalePerson };
                root.SetBinding(ContentPage.TitleProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding { Path = "BindingContext.Text", Source = ppSalePerson },
                        new Binding { Path = "BindingContext.Group1Description", Source = ppSalePerson }
                    },
                    Converter = new RalriVio.Controls.GeneralStringConcatenationConverter(),
                    ConverterParameter = parentValues
                });
            };
            await ppSalePerson.OpenPopup();
        }

        #endregion

        #region ev user input note

        private void note_editor_TextChanged(object sender, EventArgs e)
        {
            // VoucherObj.note is compared with the last seen value, not the editor's text. This
            // way a repeated event with the same note does not raise the change flag again. A null
            // VoucherObj is ignored.
            if (VoucherObj != null && VoucherObj.note != TempNote)
            {
                IsVoucherDataChange = true;
                TempNote = VoucherObj.note;
            }
        }

        #endregion

        #region item Template
        /// <summary>
        /// Each access reads the application resources anew. A missing "SalePersonTemplate" key
        /// throws.
        /// </summary>
        public DataTemplate SalePersonTemplate => SalePersonDataTemplate();

        public DataTemplate SalePersonDataTemplate()
        {
            DataTemplate template = (DataTemplate)Application.Current.Resources["SalePersonTemplate"];
            return template;
        }

        public DataTemplate CustomTagTemplate(FlexLayout flTag)
        {
            DataTemplate template = new DataTemplate(() =>
            {
                Label lblTagName = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblTagName.SetBinding(Label.TextProperty, "name");

                Image imgRemoveTag = new Image
                {
                    Source = "uncheck.png",
                    WidthRequest = 32,
                    Margin = new Thickness(0, -5, 0, 0)
                };
                imgRemoveTag.Effects.Add(new RalriVio.Controls.TintImageEffect { TintColor = Color.White });

                TapGestureRecognizer tapRemoveTag = new TapGestureRecognizer();
                // The command is taken from the tag FlexLayout's BindingContext, because the
                // chip's own context is the tag item.
                tapRemoveTag.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveTagTappedCommand", source: flTag));
                // The tag item itself is passed, so the command knows which tag to remove.
                tapRemoveTag.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                imgRemoveTag.GestureRecognizers.Add(tapRemoveTag);

                Frame fTag = new Frame
                {
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Children = { lblTagName, imgRemoveTag }
                    },
                    Padding = new Thickness(8, 8, 0, 5),
                    Margin = new Thickness(0, 7, 7, 0),
                    BorderColor = (Color)Application.Current.Resources["Primary"],
                    BackgroundColor = (Color)Application.Current.Resources["Primary"],
                    CornerRadius = 20
                };
                return fTag;
            });
            return template;
        }

        public DataTemplate TagTemplate()
        {
            DataTemplate template = (DataTemplate)Application.Current.Resources["TagTemplateSVDetailPage"];
            return template;
        }
        #endregion
    }
}

/*
 * Flags unsaved note edits and supplies the data templates for sale persons and tags. Two
 * templates are looked up by key in the application resources. The third is built in code: each
 * tag chip shows the tag's name and a remove icon, and tapping the icon runs a command found on
 * the binding context of the FlexLayout passed in.
 */
using System;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage
    {

        #region ev user input note

        private void note_editor_TextChanged(object sender, EventArgs e)
        {
            // TempNote holds the last note value seen here, so the change flag is set only when
            // the bound note differs from it. Nothing happens while VoucherObj is null.
            if (VoucherObj != null && VoucherObj.note != TempNote)
            {
                IsVoucherDataChange = true;
                TempNote = VoucherObj.note;
            }
        }

        #endregion

        #region item Template
        /// <summary>
        /// Each read of this property repeats the resource lookup through SalePersonDataTemplate
        /// rather than caching the template.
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
                // The tint turns the icon white to match the white label on the Primary-coloured
                // chip.
                imgRemoveTag.Effects.Add(new RalriVio.Controls.TintImageEffect { TintColor = Color.White });

                TapGestureRecognizer tapRemoveTag = new TapGestureRecognizer();
                // The chip's own BindingContext is the tag item, so the binding source is set to
                // flTag to read RemoveTagTappedCommand from the layout's BindingContext instead.
                tapRemoveTag.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveTagTappedCommand", source: flTag));
                // The "." path passes the chip's bound tag item as the parameter, which tells the
                // command which tag to remove.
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

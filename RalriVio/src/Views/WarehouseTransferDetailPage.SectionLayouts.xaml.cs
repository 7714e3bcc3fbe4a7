/*
 * Builds parts of the warehouse transfer detail page in code: the issuer and receiver signature
 * frames, the image attachment frame, the add-item buttons and a stock balance row. Most bindings
 * resolve against the page's BindingContext, but the signature placeholders bind to flags on the
 * page itself (source: this), and each "downloading" label binds to its own Image's IsLoading. The
 * signature and attachment builders share slFooterLayout, which sits in row 6 of MainLayout.
 * InitializeSignatureLayout always creates that footer, so it must run before
 * InitializeAttachmentLayout for the attach frame to sit in the same footer. The attach handlers
 * upload to or delete from blob storage and then either save the URL through the API or mark a
 * local change.
 */
using APIAccess;
using AzureBlobHelper;
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
	public partial class WarehouseTransferDetailPage : ContentPage
	{
		void InitializeSignatureLayout()
		{
			// The image loads the issuer signature from scheck_i_url, and the label beside it is
			// visible only while this image reports IsLoading.
			Image stockIssuerImage = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 100,
				HeightRequest = 100,
			}
			.Bind(Image.SourceProperty, "WarehouseTransfer.scheck_i_url");

			// Shown when the page's IsNullStockIssuer is false; the placeholder below binds the
			// same flag without the converter, so exactly one of the two is visible.
			StackLayout stockIssuerScheckLayout = new StackLayout
			{
				Children =
				{
					new Grid
                    {
						Padding = new Thickness(0,0,0,15),
						Children =
						{
							stockIssuerImage,
							new Label
							{
								HorizontalOptions = LayoutOptions.Center,
								Text = AppResources.DownloadingImage,
							}
							.Bind(Label.IsVisibleProperty, "IsLoading", source: stockIssuerImage)
						}
					},
					new BoxView
					{
						Style = (Style)Application.Current.Resources["Line"]
					},
					new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalOptions = LayoutOptions.Center,
						Padding = new Thickness(0,15,0,0),
					}
					.Bind(Label.TextProperty,"WarehouseTransfer.scheck_i_by")
				},
			}
			.Bind(IsVisibleProperty, "IsNullStockIssuer", converter: new InverseBoolConverter(),
				source: this);

			StackLayout stockIssuerSignLayout = new StackLayout
			{
				Children =
					{
						new Controls.IconView
						{
							Source = "signature.png",
							Foreground = Color.Gray,
							WidthRequest = 100,
							HeightRequest = 100,
						}
					},
				VerticalOptions = LayoutOptions.CenterAndExpand,
			}
			.Bind(IsVisibleProperty, "IsNullStockIssuer", source: this);

			// The frame's visibility comes from IsVisibleStockIssuerSign on the BindingContext,
			// not from the page, unlike the inner layouts.
			Frame stockIssuerScheckFrame = new Frame
			{
				Padding = 10,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 150,
				Style = (Style)Application.Current.Resources["DashFrame"],
				Content = new StackLayout
				{
					Children =
					{
						new Label
						{
							Text = AppResources.StockIssuer,
							Style = (Style)Application.Current.Resources["fLabel"]
						},
						stockIssuerScheckLayout,
						stockIssuerSignLayout
					}
				}
			}
			.Bind(IsVisibleProperty, "IsVisibleStockIssuerSign");
			// The recognizer sits on the whole frame, so a tap on the image, the name or the
			// placeholder all raise StockIssuer_Tapped.
			TapGestureRecognizer stockIssuerSignTapGestureRecognizer = new TapGestureRecognizer();
			stockIssuerSignTapGestureRecognizer.Tapped += StockIssuer_Tapped;
			stockIssuerScheckFrame.GestureRecognizers.Add(stockIssuerSignTapGestureRecognizer);

			// The receiver side mirrors the issuer side, using the scheck_r_* fields and
			// IsNullStockReceiver.
			Image stockReceiverImage = new Image
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 100,
				HeightRequest = 100
			}
			.Bind(Image.SourceProperty, "WarehouseTransfer.scheck_r_url");

			StackLayout stockReceiverScheckLayout = new StackLayout
			{
				Children =
				{
					new Grid
					{
						Padding = new Thickness(0,0,0,15),
						Children =
						{
							stockReceiverImage,
							new Label
							{
								HorizontalOptions = LayoutOptions.Center,
								Text = AppResources.DownloadingImage,
							}
							.Bind(Label.IsVisibleProperty, "IsLoading", source: stockReceiverImage)
						}
					},
					new BoxView
					{
						Style = (Style)Application.Current.Resources["Line"]
					},
					new Label
					{
						Style = (Style)Application.Current.Resources["TextStyle"],
						HorizontalOptions = LayoutOptions.Center,
						Padding = new Thickness(0,15,0,0),
					}
					.Bind(Label.TextProperty,"WarehouseTransfer.scheck_r_by")
				},
			}
			.Bind(IsVisibleProperty, "IsNullStockReceiver", converter: new InverseBoolConverter(),
				source: this);

			StackLayout stockReceiverSignLayout = new StackLayout
			{
				Children =
					{
						new Controls.IconView
						{
							Source = "signature.png",
							Foreground = Color.Gray,
							WidthRequest = 100,
							HeightRequest = 100,
						}
					},
				VerticalOptions = LayoutOptions.CenterAndExpand,
			}
			.Bind(IsVisibleProperty, "IsNullStockReceiver", source: this);

			// This frame binds the same IsVisibleStockIssuerSign as the issuer frame, but
			// inverted, so only one of the two signature frames is shown at a time.
			Frame stockReceiverScheckFrame = new Frame
			{
				Padding = 10,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 150,
				Style = (Style)Application.Current.Resources["DashFrame"],
				Content = new StackLayout
				{
					Children =
					{
						new Label
						{
							Text = AppResources.StockReceiver,
							Style = (Style)Application.Current.Resources["fLabel"]
						},
						stockReceiverScheckLayout,
						stockReceiverSignLayout
					}
				}
			}
			.Bind(IsVisibleProperty, "IsVisibleStockIssuerSign", converter: new InverseBoolConverter());
			TapGestureRecognizer stockReceiverSignTapGestureRecognizer = new TapGestureRecognizer();
			stockReceiverSignTapGestureRecognizer.Tapped += StockReceiver_Tapped;
			stockReceiverScheckFrame.GestureRecognizers.Add(stockReceiverSignTapGestureRecognizer);

			slSignatureLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 0,
				Children =
				{
					stockIssuerScheckFrame,
					stockReceiverScheckFrame
				}
			};

			// Horizontal footer holding the signature column; the attachment frame is appended
			// beside it later.
			slFooterLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 10, 0, 0),
				Children =
				{
					slSignatureLayout
				}
			};
			// Placed at column 0, row 6 of the MainLayout grid.
			MainLayout.Children.Add(slFooterLayout, 0, 6);
		}

		void InitializeAttachmentLayout()
		{
			attachFrame = new AttachFrame();

			// The frame's preview image follows ImgSource on the BindingContext, which the
			// handlers below set.
			attachFrame
				.Bind(AttachFrame.AttachImageSourceProperty, "ImgSource");

			attachFrame.Attached += async (stream) =>
			{
				// A null stream is ignored. If the server check fails, the helper shows an alert
				// and nothing is uploaded or saved.
				if (stream == null)
					return;

				if (!await Functions.IsConnectedWithServerAndShowAlert())
					return;

				if (Variables.IsCloudStorageUse && stream != null)
				{
					// Any previous blob is removed before the new upload. The new blob is named
					// with a fresh GUID plus ".jpeg" under "wt" for this AppId, and its URL
					// replaces url_attach.
					if (!string.IsNullOrWhiteSpace(WarehouseTransfer.url_attach) || System.IO.Path.GetExtension(WarehouseTransfer.url_attach) == ".png")
					{
						await BlobStorage.DeleteFileAsync(WarehouseTransfer.url_attach);
					}
					WarehouseTransfer.url_attach = await Functions.UploadToBlob(stream, Variables.AppId, BlobStorage.MediaType.Image, "wt", Guid.NewGuid().ToString() + ".jpeg");
				}

				// Transfers that came from the server save the URL at once, with a toast when the
				// update reports more than zero rows. Local transfers make no API call and only
				// raise IsAttachmentDataChange.
				if (WarehouseTransfer.is_serverdata)
				{
					if (await APIAccess.warehouse_transfer.UpdateUrlAttach(WarehouseTransfer) > 0)
					{
						DependencyService.Get<Services.IToast>().LongAlert("Attached image.");
					}
				}
				else
				{
                    IsAttachmentDataChange = true;
				}
				// With cloud storage off, url_attach is left unchanged here, so ImgSource gets the
				// earlier value back.
				ImgSource = WarehouseTransfer.url_attach;
			};
			attachFrame.UnAttached += async (stream) =>
			{

				// Removal neither checks connectivity nor uses the stream argument. It deletes the
				// blob when a URL is set and then stores an empty string.
				if (!string.IsNullOrWhiteSpace(WarehouseTransfer.url_attach))
				{
					await BlobStorage.DeleteFileAsync(WarehouseTransfer.url_attach);
				}
				WarehouseTransfer.url_attach = "";

				if (WarehouseTransfer.is_serverdata)
				{
					if (await APIAccess.warehouse_transfer.UpdateUrlAttach(WarehouseTransfer) > 0)
					{
						DependencyService.Get<Services.IToast>().LongAlert("Deleted image.");
					}
				}
				else
				{
					// For a local transfer, removing the image clears the change flag set by the
					// Attached handler.
					IsAttachmentDataChange = false;
				}

			};

			// Joins the footer built by InitializeSignatureLayout when it exists. Otherwise it
			// builds an identical footer and adds it to row 6 itself.
			if (slFooterLayout != null)
				slFooterLayout.Children.Add(attachFrame);
			else
			{
				slFooterLayout = new StackLayout
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0, 10, 0, 0),
					Children =
					{
						attachFrame
					}
				};

				MainLayout.Children.Add(slFooterLayout, 0, 6);
			}
		}

		/// <summary>
		/// Adds two rounded Primary-coloured buttons to slAddLayout, which must already exist.
		/// "Item" raises Plus_Tapped, and "RequestedItems" opens the purchase request popup and
		/// shows only when IsVisibleAddRequestItem is true. Both are hidden together through
		/// IsVisibleAddItemLayout on their container.
		/// </summary>
		public void InitializeAddItemLayout()
		{
			Frame addItemFrame = new Frame
			{
				Padding = 5,
				CornerRadius = 30,
				BackgroundColor = (Color)Application.Current.Resources["Primary"],
				Content = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						new Image
						{
							Source = "plus.png",
							WidthRequest = 33,
							HeightRequest = 33
						}
						.Effects(new TintImageEffect
						{
							TintColor = Color.White
						}),
						new Label
						{
							Text = AppResources.Item,
							Style = (Style)Application.Current.Resources["fLabel"],
							TextColor = Color.White,
							Padding = new Thickness(5,5,0,0)
						}
					}
				},
			};
			TapGestureRecognizer addItemFrameTapGesturRecognizer = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};
			addItemFrameTapGesturRecognizer.Tapped += Plus_Tapped;
			addItemFrame.GestureRecognizers.Add(addItemFrameTapGesturRecognizer);

			Frame addRequestItemFrame = new Frame
			{
				Padding = 5,
				CornerRadius = 30,
				BackgroundColor = (Color)Application.Current.Resources["Primary"],
				Content = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children =
					{
						new Image
						{
							Source = "plus.png",
							WidthRequest = 33,
							HeightRequest = 33
						}
						.Effects(new TintImageEffect
						{
							TintColor = Color.White
						}),
						new Label
						{
							Text = AppResources.RequestedItems,
							Style = (Style)Application.Current.Resources["fLabel"],
							TextColor = Color.White,
							Padding = new Thickness(5,5,0,0)
						}
					}
				}
			}
			.Bind(IsVisibleProperty, "IsVisibleAddRequestItem");

			TapGestureRecognizer addRequestItemFrameTapGestureRecognizer = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};
			addRequestItemFrameTapGestureRecognizer.Tapped += async (sd, er) =>
			{
				await OpenPurchaseRequestItemsPopup();
			};
			addRequestItemFrame.GestureRecognizers.Add(addRequestItemFrameTapGestureRecognizer);

			slAddItemLayout = new StackLayout
			{
				Spacing = 20,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children =

				{
					addItemFrame,
					addRequestItemFrame
				}
			}
			.Bind(IsVisibleProperty, "IsVisibleAddItemLayout");
			slAddLayout.Children.Add(slAddItemLayout);
		}

        /// <summary>
        /// Returns a one-row layout with the stock balance of the selected item in the current
        /// warehouse. It returns null when no balance is found or when anything throws. A null
        /// itemid makes .Value throw, which lands in the catch, shows the error dialog and returns
        /// null.
        /// </summary>
        private async Task<StackLayout> InitializeStockBalance()
        {
            try
            {
				ItemBalance item = await GetItemBalanceByWarehouse(SelectedDetail.itemid.Value);
				if (item == null)
				{ return null; }

				// The balance chooses the colour of both labels: above zero is black, and zero or
				// below is red. For example, 5 is black, while 0 and -2 are red.
				decimal _clBalance = item.stock_balance;

				Label titleLabel = new Label
				{
					Style = (Style)Application.Current.Resources["TextStyle"],
					Text = AppResources.StockBalance + " : ",
					TextColor = _clBalance > 0 ? Color.Black : Color.Red
				}
                ;
				// The number is formatted by GetNumberFormattedString with the SDECP option.
				Label valueLabel = new Label
				{
					Style = (Style)Application.Current.Resources["TextStyle"],
					Text = Functions.GetNumberFormattedString(_clBalance, Options.options.SDECP),
					TextColor = _clBalance > 0 ? Color.Black : Color.Red
				}
					// The star widths split the row 1:2, so on a 300-unit row the title gets 100
					// and the value 200.
					; Grid gridColumn = new Grid
				{

					RowDefinitions =
						{
							new RowDefinition{Height = GridLength.Auto}
						},
					ColumnDefinitions =
						{
							new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
							new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						},
					Children =
						{
							{titleLabel,0,0 },
							{valueLabel,1,0 },
						},

				}
				;

				// The wrapper adds 15 units of top padding above the balance row.
				StackLayout sl = new StackLayout
				{
					Children =
					{
						gridColumn
					},
					Spacing = 0,
					Padding = new Thickness(0, 15, 0, 0),
				}
				;
				return sl;
			}
			catch (Exception e)
			{
				await AlertDialog.ShowErrorDialog(e.Message);
				return null;
			}
		}
	}
}

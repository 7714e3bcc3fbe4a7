/*
 * Extends WebView with a bindable Uri string that drives the page's Source. It also adds two
 * one-way flags, IsPDF and IsUrl, which are stored but not read within this class.
 */
using System;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class PdfWebView: WebView
    {
		#region New Bindable Properties
		public static readonly BindableProperty UriProperty =
			BindableProperty.Create(
				propertyName: "Uri",
				returnType: typeof(string),
				declaringType: typeof(PdfWebView),
				defaultValue: null,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					var shwbvwPdf = bindable as PdfWebView;
					if (shwbvwPdf is null)
					{
						return;
					}
					// The string converts implicitly to a URL web view source, so each new Uri
					// value, including one pushed through the two-way binding, makes the view
					// navigate to that address.
					shwbvwPdf.Source = (string)newValue;
				});
		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}

		public static readonly BindableProperty IsPDFProperty =
			BindableProperty.Create(
				propertyName: nameof(IsPDF),
				returnType: typeof(bool),
				declaringType: typeof(PdfWebView),
				defaultValue: false,
				defaultBindingMode: BindingMode.OneWay);
		public bool IsPDF
		{
			get { return (bool)GetValue(IsPDFProperty); }
			set { SetValue(IsPDFProperty, value); }
		}

		public static readonly BindableProperty IsUrlProperty =
			BindableProperty.Create(
				propertyName: nameof(IsUrl),
				returnType: typeof(bool),
				declaringType: typeof(PdfWebView),
				defaultValue: false,
				defaultBindingMode: BindingMode.OneWay);
		public bool IsUrl
		{
			get { return (bool)GetValue(IsUrlProperty); }
			set { SetValue(IsUrlProperty, value); }
		}
		#endregion
	}
}

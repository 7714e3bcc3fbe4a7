/*
 * XAML markup extension that looks up Text as a key in the embedded AppResources resources and
 * returns the localized string, or the key itself when no entry exists. The culture comes from
 * Variables.Language when the extension is created on iOS or Android; on other platforms it stays
 * null, so the resource manager falls back to the current UI culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

using RalriVio.Globals;
using RalriVio.Resources;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Helpers
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "RalriVio.Resources.AppResources";

        public string Text { get; set; }

        /*
         * Have to manually set CultureInfo under ios, it will always default to en-US
         */
        readonly CultureInfo ci;

        /// <summary>
        /// Created on first use and shared by every instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = GetCurrentCultureInfo();
            }
        }

        public static CultureInfo GetCurrentCultureInfo()
        {
            var cc = "";
            // Only Myanmar Unicode maps to my-MM; every other language setting uses en-US.
            if (Variables.Language == Variables.Lang.MyanmarUnicode)
            {
                cc = "my-MM";
            }
            else
            {
                cc = "en-US";
            }

            CultureInfo ci = null;
            // If the platform cannot create the culture, null is returned and lookups use the
            // current UI culture.
            try
            {
                ci = new CultureInfo(cc);
            }
            catch (CultureNotFoundException)
            { }

            return ci;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Text yields an empty string without any resource lookup.
            if (Text == null)
                return string.Empty;

            var translation = ResMgr.Value.GetString(Text, ci);
            if (translation == null)
            {
                translation = Text;
            }
            return translation;
        }
    }
}

using Xamarin.Forms;

namespace RalriVio.Resources.Styles
{
    /// <summary>
    /// The app-wide styles of XamarinStyles.xaml; App.xaml's Source makes the dictionary from this type.
    /// </summary>
    public partial class XamarinStyles : ResourceDictionary
    {
        public XamarinStyles()
        {
            InitializeComponent();
        }
    }
}

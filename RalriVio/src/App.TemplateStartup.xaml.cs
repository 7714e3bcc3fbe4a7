using System;
using System.Net;
using System.Net.Security;
using RalriVio.APIAccess;
using RalriVio.Services;
using RalriVio.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            
#if DEBUG
            if (SystemVariables.BASE_API_URL.Contains("localhost"))
            {
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, ssl) =>
                    ssl == SslPolicyErrors.None || (sender is HttpWebRequest request && request.RequestUri.IsLoopback);
            }
#endif

            var dsc =  DependencyService.Get<ISystemInformationService>();
            dsc.IsWeb();
#if WINDOWS_UWP
            MainPage = new LoginPage();
#else
            MainPage = new NavigationPage(new LoginPage());
#endif
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }


        public static bool IsTablet => Device.Idiom == TargetIdiom.Tablet;
        public static bool IsPhone => Device.Idiom == TargetIdiom.Phone;
    }
}

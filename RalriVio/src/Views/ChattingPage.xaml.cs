/*
 * Builds a web chat login URL from shared global state and exposes it as a bindable property. The
 * constructor builds it once and binds the page to itself, so XAML can read WebUrl. Each time the
 * page appears, it invokes the SignalR callback and rebuilds the URL only when the global refresh
 * flag is set.
 */
using RalriVio.Globals;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChattingPage : ContentPage
    {
        private string webUrl;

        public string WebUrl
        {
            get => webUrl;
            set
            {
                webUrl = value;
                // Without this notification, a URL rebuilt in OnAppearing would not reach the
                // bound view.
                OnPropertyChanged("WebUrl");
            }
        }



        public ChattingPage ()
		{
			InitializeComponent ();

            AssignWebUrl();

            this.BindingContext = this;
        } 


        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            SignalrManager.ChattingPageOnAppearing?.Invoke();
            
            if (Variables.IsShouldRefreshWebUrl)
            {
                AssignWebUrl();
                // Clearing the flag keeps the current URL on later appearances until something
                // sets the flag again.
                Variables.IsShouldRefreshWebUrl = false;
            }
        }

        void AssignWebUrl()
        {

            // If any of these three is null, WebUrl keeps its previous value, which is null on
            // first construction.
            if (Variables.CurrentUser != null && Variables.AppId != null && Variables.CurrentChatResponseResult != null)
            {
                // Each value is URL-encoded so characters such as & or = inside tokens cannot
                // split the query string.
                WebUrl = Variables.MessagingURL + "/#/exlogin/?appuserid=" + HttpUtility.UrlEncode(Variables.CurrentChatResponseResult.appUserId) + "&pwd=" + HttpUtility.UrlEncode(Variables.CurrentUser.pwd1) + "&appid=" + HttpUtility.UrlEncode(Variables.AppId) + "&userid=" + HttpUtility.UrlEncode(Variables.CurrentChatResponseResult.userid) + "&refreshtoken=" + HttpUtility.UrlEncode(Variables.CurrentChatResponseResult.refreshtoken) + "&token=" + HttpUtility.UrlEncode(Variables.CurrentChatResponseResult.token) + "&branchid=" + HttpUtility.UrlEncode(Variables.CurrentUser.branchid.ToString()) + "&usertype=" + HttpUtility.UrlEncode("Officer") + "&mainColor=52c41a";
            }
        }
    }
}

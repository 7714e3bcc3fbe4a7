/*
 * Finishes the activity tracked by the CurrentActivity plugin and removes its task from the recent
 * apps list.
 */
using RalriVio.Services;
using Plugin.CurrentActivity;
[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.CloseApplicationService))]
namespace RalriVio.Droid.Services
{
    public class CloseApplicationService : ICloseApplicationService
    {
        public void CloseApplication()
        {
            CrossCurrentActivity.Current.Activity.FinishAndRemoveTask();
        }
    }
}

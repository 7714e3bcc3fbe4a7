// Stand-in for Plugin.CurrentActivity (package Plugin.CurrentActivity, not served): holds the activity
// that MainActivity registers at start-up, for the services that need the foreground activity.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            private readonly object gate = new object();
            private Activity activity;

            public Activity Activity
            {
                get { lock (gate) return activity; }
                set { lock (gate) activity = value; }
            }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

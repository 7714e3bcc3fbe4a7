// Stand-in for Rg.Plugins.Popup's Android entry class Popup (package Rg.Plugins.Popup, not served).
// The context is taken as object so that this assembly, which the shared app's XAML names, needs
// no Android reference.
using System;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The Android context the popups are shown in (set by MainActivity).</summary>
        public static object Context { get; private set; }

        public static void Init(object context)
        {
            Context = context;
        }

        /// <summary>
        /// The hardware back button: the top popup gets it first and is closed unless its
        /// OnBackButtonPressed handles it (returns true). With no popup open, backPressedHandler runs.
        /// Returns true when a popup took the press.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                if (!top.SendBackButtonPressed())
                    PopupNavigation.Stack.Remove(top);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

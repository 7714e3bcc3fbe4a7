// Stand-in for Rg.Plugins.Popup's PopupNavigation service (package Rg.Plugins.Popup, not served):
// an in-memory popup stack. A pushed popup appears (Appearing) above the current page, a popped one
// disappears (Disappearing); the device stand-in shows the top of PopupStack.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        internal static readonly PopupStackNavigation Stack = new PopupStackNavigation();

        public static IPopupNavigation Instance => Stack;
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        private readonly List<PopupPage> pages = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (pages)
                    return pages.ToArray();
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (pages)
            {
                if (pages.Contains(page))
                    throw new InvalidOperationException("This popup is open already.");
                pages.Add(page);
            }
            // A popup takes the application's resources while it is shown.
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            page.SendAppearing();
            // The animate argument is ignored and the returned task is already complete, whereas
            // Rg.Plugins.Popup animates the popup in when animate is true and completes its task
            // after the animation.
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (pages)
            {
                if (pages.Count == 0)
                    throw new InvalidOperationException("No popup is open.");
                page = pages[pages.Count - 1];
            }
            Remove(page);
            // Here too no closing animation runs before the returned task completes, unlike the
            // library.
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            PopupPage[] open;
            lock (pages)
            {
                if (pages.Count == 0)
                    throw new InvalidOperationException("No popup is open.");
                open = pages.ToArray();
            }
            for (int i = open.Length - 1; i >= 0; i--)
                Remove(open[i]);
            return Task.CompletedTask;
        }

        internal void Remove(PopupPage page)
        {
            lock (pages)
            {
                if (!pages.Remove(page))
                    return;
            }
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
        }
    }
}

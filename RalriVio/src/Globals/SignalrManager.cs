/*
 * Keeps one shared connection-state object whose IsConnected setter passes each change both to a
 * static callback and to the standard property-change event. Code that assigns the callback and
 * views bound to the property therefore get the same update. The other static callbacks are plain
 * delegate fields that any code may assign or invoke.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using Xamarin.Essentials;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace RalriVio.Globals
{
    public class SignalrManager : INotifyPropertyChanged
    {
        public static SignalrManager srmanager = new SignalrManager();

        public static Action<bool> SrConnectionChanged;
        public static Action<bool> ClaimPaymentChanged;
        public static Action SrConnectionClosed;
        public static Action BranchChanged;
        public static Action TaskChanged;
        public static Action ChattingPageOnAppearing;
        public static Action MessageSeenUpdated { get; set; }

        private bool isConnected;

        public bool IsConnected
        {
            get { return isConnected; }

            set
            {
                // The value is stored before either notification fires, so handlers that read
                // IsConnected see the new state; both notifications fire even when the value has
                // not changed.
                isConnected = value;

                SrConnectionChanged?.Invoke(isConnected);
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

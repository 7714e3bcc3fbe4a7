/*
 * Contract for starting and stopping a foreground service, a ReceiveNotification entry point
 * taking title and message, and a NotificationReceived event.
 */
using System;
namespace RalriVio.Services
{
    public interface IBackgroundService
    {
        void StartForegroundServiceCompat();
        void StopForegroundServiceCompat();
        event EventHandler NotificationReceived;
        void ReceiveNotification(string title, string message);
    }
}

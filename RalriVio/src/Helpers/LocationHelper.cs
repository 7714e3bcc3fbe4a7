/*
 * Runs at most one background loop at a time. While a user is signed in, the loop takes the
 * device's last known position every Interval and inserts it as a dirty row. StartListening and
 * StopListening only create or cancel the loop's token source and return at once, without waiting
 * for the loop to start or end.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RalriVio.Helpers
{
    /// <summary>
    /// Follows where the signed-in user is while the foreground service runs: every interval the
    /// device's location is stored as a UserTblLocationSync row (dirty), which the data sync sends
    /// to the server.
    /// </summary>
    public static class LocationHelper
    {
        /// <summary>
        /// Read before each pause, so a changed value takes effect from the next wait.
        /// </summary>
        public static TimeSpan Interval = TimeSpan.FromMinutes(5);
        static CancellationTokenSource listening;

        public static bool IsListening => listening != null;

        public static Task StartListening()
        {
            if (listening != null)
                return Task.CompletedTask;
            // The loop keeps its own token, so StopListening can clear the field and a later start
            // can create a new source without affecting this loop.
            var cts = listening = new CancellationTokenSource();
            _ = Task.Run(() => Listen(cts.Token));
            return Task.CompletedTask;
        }

        public static Task StopListening()
        {
            listening?.Cancel();
            listening = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// An OperationCanceledException thrown inside the body gets past the filter below and ends
        /// this task.
        /// </summary>
        static async Task Listen(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var user = Variables.CurrentUser;
                    // With no user, or no cached position yet, location is null and this round
                    // writes nothing.
                    var location = user == null ? null : await Geolocation.GetLastKnownLocationAsync();
                    // Checked again after the await, so no row is written once StopListening has
                    // cancelled.
                    if (location != null && !token.IsCancellationRequested)
                    {
                        await DataAccess.UserTblLocation.InsertAsync(new UserTblLocationSync
                        {
                            rowid = user.rowid,
                            at = DateTime.Now,
                            lat = (decimal)location.Latitude,
                            lon = (decimal)location.Longitude,
                            dirty = true
                        });
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Logger.Log(ex, nameof(LocationHelper));
                }
                // Cancelling ends the wait early; the exception is swallowed and the loop
                // condition then exits.
                try { await Task.Delay(Interval, token); }
                catch (OperationCanceledException) { }
            }
        }
    }
}

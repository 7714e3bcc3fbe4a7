/*
 * Plays audio files bundled in the app's assets through one reused Android MediaPlayer, which
 * prepares asynchronously and starts once preparation finishes. Play(path) switches tracks, the
 * parameterless Play and Pause resume or pause the current player, and OnFinishedPlaying is raised
 * from the Completion handler when a track ends.
 */
using Android.Content.Res;
using RalriVio.Droid.Services;
using RalriVio.Services;
using System;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.AudioPlayerService))]
namespace RalriVio.Droid.Services
{
    public class AudioPlayerService : IAudioPlayerService
    {
        /// <summary>
        /// Play(path) creates this on first use and resets it for each later track.
        /// </summary>
        private Android.Media.MediaPlayer _mediaPlayer;

        public Action OnFinishedPlaying { get; set; }

        public AudioPlayerService()
        {

        }

        public void Play(string pathToAudioFile)
        {
            if (_mediaPlayer != null)
            {
                // Unsubscribing first keeps at most one Completion subscription, because the
                // Prepared handler adds it again for every prepared track; it also stops the old
                // track from raising OnFinishedPlaying.
                _mediaPlayer.Completion -= MediaPlayer_Completion;
                _mediaPlayer.Stop();
            }

            AssetFileDescriptor afd = null;

            try
            {
                // The path is relative to the assets folder. If it can't be opened, the error is
                // only logged and any earlier track stays stopped.
                afd = Android.App.Application.Context.Assets.OpenFd(pathToAudioFile);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error openfd: " + ex);
            }

            if (afd != null)
            {
                if (_mediaPlayer == null)
                {
                    _mediaPlayer = new Android.Media.MediaPlayer();
                    // Registered once, when the player is created. It starts playback only after
                    // the asynchronous prepare completes.
                    _mediaPlayer.Prepared += (sender, args) =>
                    {
                        _mediaPlayer.Start();
                        _mediaPlayer.Completion += MediaPlayer_Completion;
                    };
                }

                // Reset returns a reused player to the idle state that SetDataSource needs.
                _mediaPlayer.Reset();
                _mediaPlayer.SetVolume(1.0f, 1.0f);
                _mediaPlayer.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);

                _mediaPlayer.PrepareAsync();
            }
        }

        private void MediaPlayer_Completion(object sender, EventArgs e)
        {
            OnFinishedPlaying?.Invoke();
        }

        public void Pause()
        {
            _mediaPlayer?.Pause();
        }

        public void Play()
        {
            _mediaPlayer?.Start();
        }

        private void StartPlaying(string path)
        {
            _mediaPlayer = new Android.Media.MediaPlayer();
            try
            {
                _mediaPlayer.SetDataSource(path);
                _mediaPlayer.Prepare();
                _mediaPlayer.Start();
            }
            catch (Exception)
            {
            }
        }

        private void StopPlaying()
        {
            if (_mediaPlayer == null) return;

            _mediaPlayer.Release();
            _mediaPlayer = null;
        }
    }
}

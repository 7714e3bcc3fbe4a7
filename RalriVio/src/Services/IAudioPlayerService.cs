/*
 * Audio playback contract: play a file or resume, pause, and a finished-playing callback.
 */
using System;

namespace RalriVio.Services
{
    public interface IAudioPlayerService
    {
        Action OnFinishedPlaying { get; set; }
        void Play(string pathToAudioFile);
        void Play();
        void Pause();
    }
}

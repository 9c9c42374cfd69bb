/*
 * Audio playback contract: play a file, play again, pause, plus a completion callback.
 */
using System;

namespace IxsaZa.Services
{
    public interface IAudioPlayerService
    {
        void Play(string pathToAudioFile);
        void Play();
        void Pause();
        Action OnFinishedPlaying { get; set; }
    }
}

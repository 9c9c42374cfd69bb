/*
 * Plays an asset sound through one MediaPlayer that is created on the first Play(path) and reused
 * afterwards; Play() and Pause() act on that player and do nothing before it exists.
 */
using System;
using Android.Media;
using IxsaZa.Droid.Services;
using IxsaZa.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AudioPlayerService))]
namespace IxsaZa.Droid.Services
{
    /// <summary>
    /// Plays the sounds shipped in the app's Assets folder (fail.mp3, success.mp3).
    /// </summary>
    public class AudioPlayerService : IAudioPlayerService
    {
        private MediaPlayer mediaPlayer;

        public Action OnFinishedPlaying { get; set; }

        public void Play(string pathToAudioFile)
        {
            if (mediaPlayer == null)
            {
                mediaPlayer = new MediaPlayer();
                // Playback starts only once the asynchronous prepare below has finished; the
                // handlers are attached once, with the player, so they do not pile up across
                // calls.
                mediaPlayer.Prepared += (sender, e) => mediaPlayer.Start();
                mediaPlayer.Completion += (sender, e) => OnFinishedPlaying?.Invoke();
            }

            // A new sound replaces the one playing.
            mediaPlayer.Reset();
            var descriptor = Application.Context.Assets.OpenFd(pathToAudioFile);
            mediaPlayer.SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
            // MediaPlayer does not need the descriptor after SetDataSource returns, so it is
            // closed here.
            descriptor.Close();
            mediaPlayer.PrepareAsync();
        }

        public void Play()
        {
            mediaPlayer?.Start();
        }

        public void Pause()
        {
            mediaPlayer?.Pause();
        }
    }
}

// Stand-in for Android.Media.MediaPlayer of Mono.Android. The stand-in phone has no speaker: a
// started player records the sound it plays (AndroidDevice.Sounds) and completes.
using System;
using Android.StandIn;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        Java.IO.FileDescriptor _source;
        bool _prepared;

        public event EventHandler Prepared;
        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            if (_source != null)
                throw new Java.Lang.IllegalStateException("setDataSource called in state " + (_prepared ? "Prepared" : "Initialized"));
            _source = fd;
        }

        public void Reset()
        {
            _source = null;
            _prepared = false;
            IsPlaying = false;
        }

        /// <summary>
        /// No effect in this stub; Android sets the player's output volume.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void Prepare()
        {
            if (_source == null)
                throw new Java.Lang.IllegalStateException("prepare called in state Idle");
            _prepared = true;
        }

        public void PrepareAsync()
        {
            Prepare();
            AndroidDevice.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        public void Start()
        {
            if (!_prepared)
                throw new Java.Lang.IllegalStateException("start called in state Idle");
            IsPlaying = true;
            AndroidDevice.RecordSound(_source.Name, _source.Content.Length);
            // Completion comes with the next posted callback, not after the sound's length, unless
            // Pause, Stop or Reset ran first.
            AndroidDevice.Post(() =>
            {
                if (!IsPlaying)
                    return;
                IsPlaying = false;
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Pause() => IsPlaying = false;

        public void Stop()
        {
            IsPlaying = false;
            _prepared = false;
        }

        public void Release() => Reset();
    }
}

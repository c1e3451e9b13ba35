// Stands in for Mono.Android's Android.Media: a silent audio device (sound pool and media player keep their state, play nothing).
using System;
using System.Threading;
using Android.Content.Res;

namespace Android.Media
{
	public enum Stream { Music = 3 }

	public enum AudioUsageKind { Game = 14 }

	public enum AudioContentType { Sonification = 4 }

	public class AudioManager : Java.Lang.Object { }

	public class AudioAttributes : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			public Builder SetUsage(AudioUsageKind usage) => this;
			public Builder SetContentType(AudioContentType contentType) => this;
			public AudioAttributes Build() => new AudioAttributes();
		}
	}

	public class SoundPool : Java.Lang.Object
	{
		int lastSampleId, lastStreamId;

		public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }

		public event EventHandler<LoadCompleteEventArgs> LoadComplete;

		public int Load(AssetFileDescriptor afd, int priority)
		{
			var id = Interlocked.Increment(ref lastSampleId);
			LoadComplete?.Invoke(this, new LoadCompleteEventArgs(id));
			return id;
		}

		public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate) => Interlocked.Increment(ref lastStreamId);
		public void AutoPause() { }
		public void AutoResume() { }

		public class Builder : Java.Lang.Object
		{
			int maxStreams = 1;
			public Builder SetAudioAttributes(AudioAttributes attributes) => this;
			public Builder SetMaxStreams(int maxStreams) { this.maxStreams = maxStreams; return this; }
			public SoundPool Build() => new SoundPool(maxStreams, Stream.Music, 0);
		}

		public class LoadCompleteEventArgs : EventArgs
		{
			public LoadCompleteEventArgs(int sampleId) { SampleId = sampleId; }
			public int SampleId { get; }
		}
	}

	public class MediaPlayer : Java.Lang.Object
	{
		public bool IsPlaying { get; private set; }
		public bool Looping { get; set; }
		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) { }
		public void Prepare() { }
		public void SetVolume(float leftVolume, float rightVolume) { }
		public void Start() => IsPlaying = true;
		public void Pause() => IsPlaying = false;
		public void Stop() => IsPlaying = false;
		public void SeekTo(int msec) { }
		public void Release() => IsPlaying = false;
	}
}

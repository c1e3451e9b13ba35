/*
 * Plays short sound effects through a shared SoundPool and one background music track through a
 * MediaPlayer, both tied to the game activity's lifecycle. The static constructor builds the pool,
 * routes the hardware volume keys to the music stream and subscribes to the activity's pause and
 * resume events. Effects load from assets into the pool. Music is streamed from an asset file
 * descriptor, and PlayMusic stops and releases any previous player first, so only one player
 * exists at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.Threading.Tasks;
using System.IO;
using System.Drawing;
using OpenTK.Graphics.ES20;
using GL = OpenTK.Graphics.ES20.GL;
using Velleza;

namespace velleza
{
	public static class Audio
	{
		/// <summary>
		/// Shared by every effect and capped at eight simultaneous streams by both construction
		/// paths.
		/// </summary>
		internal static SoundPool _pool;
		internal static Android.Media.AudioManager _manager;
		internal static MediaPlayer _mediaPlayer; 
        internal static float _musicVolume = 1;

        static Audio()
        {
			// API 21 and later use the builder with game-usage attributes; older versions fall
			// back to the stream-type constructor.
			if ((int)Build.VERSION.SdkInt >= 21)
			{
				AudioAttributes attributes = new  AudioAttributes.Builder()
					.SetUsage(AudioUsageKind.Game)
					.SetContentType(AudioContentType.Sonification)
					.Build();
				_pool = new  SoundPool.Builder()
					.SetAudioAttributes(attributes)
					.SetMaxStreams(8)
					.Build();
			}
			else
			{
				_pool = new  SoundPool(
					8, // maxStreams
					Android.Media.Stream.Music, //streamType
					0); // srcQuality (unused, should be 0 per API docs)
			}

			_pool.LoadComplete += Pool_LoadComplete;

			GameActivity activity = GameActivity.I;
			_manager = (Android.Media.AudioManager)activity.GetSystemService(Android.Content.Context.AudioService);
			activity.VolumeControlStream = Android.Media.Stream.Music;
			
			GameActivity.ResumeEvent += _ResumeAudioSystem;
			GameActivity.PauseEvent += _PauseAudioSystem;
        }

		/// <summary>
		/// Every sample that finishes loading is played once right away, at full volume, normal
		/// rate and with no loop.
		/// </summary>
		private static void Pool_LoadComplete(object sender, SoundPool.LoadCompleteEventArgs e)
		{
			_pool.Play(
				e.SampleId,// loaded successfully, play...
				1, //left volume
				1, //right volume
				1, //sound priority
				0, // no looping
				1); // normal playback rate
		}

		/// <summary>
		/// Returns null when the asset cannot be opened or the pool gives a non-positive sample id.
		/// Exceptions are caught here, so callers must check for null.
		/// </summary>
		public static SoundEffect LoadEffect(string path)
		{
			try
			{
				using (AssetFileDescriptor fd = GameActivity.I.Assets.OpenFd(path))
				{
					int id = _pool.Load(fd, 1);
					if (id > 0)
					{
						return new SoundEffect(id);
					}
				}
			}catch(Exception e){
			}
			return null;
		}

		public static Task<SoundEffect> LoadEffectAsync(string path)
		{
			return Task.Run(()=>
			{
				return LoadEffect(path);
			});
		}

        public static void PlayMusic(string path, float volume = 1, bool loop = false)
        {
			StopMusic();
			
			try
			{
				using (AssetFileDescriptor fd = GameActivity.I.Assets.OpenFd(path))
				{
					_mediaPlayer = new MediaPlayer();
					// The offset and length let MediaPlayer read a file packed inside the APK.
					// Prepare runs synchronously before Start.
					_mediaPlayer.SetDataSource(fd.FileDescriptor,fd.StartOffset,fd.Length);
					_mediaPlayer.Prepare();
					_musicVolume = volume;
					_mediaPlayer.SetVolume(volume,volume);
					_mediaPlayer.Looping = loop;
					_mediaPlayer.Start();
				}
			}catch(Exception e){
			}
		}

		/// <summary>
		/// AutoPause and AutoResume act on all pool streams at once. The player calls are wrapped
		/// because Pause and Start can fail depending on the player's state.
		/// </summary>
		private static void _PauseAudioSystem()
		{
			{
				if (_pool != null)
				{
					_pool.AutoPause();
				}
			}
			try{
				if (_mediaPlayer != null){
					_mediaPlayer.Pause();
				}
			}catch(Exception e){}
        }

        private static void _ResumeAudioSystem()
        {
          	if (_pool != null)
            	_pool.AutoResume();
			try{
				if (_mediaPlayer != null)
					_mediaPlayer.Start();
			}catch(Exception e){}
        }

		public static void StopMusic()
		{
			if (_mediaPlayer!=null){
				try{
					if (_mediaPlayer.IsPlaying) _mediaPlayer.Stop();
					_mediaPlayer.SeekTo(0);
					_mediaPlayer.Release();
				}catch(Exception e){
				}	
			}
			// Cleared even if any call above throws, so a released player is never reused.
			_mediaPlayer = null;
        }

		public static float MusicVolume
		{
			get{
				return _musicVolume;
			}
			// Has an effect only while a player exists. With none, the value is dropped and the
			// getter keeps the last volume PlayMusic set.
			set{
				if (_mediaPlayer != null){
					if (value!=_musicVolume){
						try{
							_musicVolume = value;
							_mediaPlayer.SetVolume(_musicVolume,_musicVolume);
						}catch(Exception e){
						}
					}
				}
			}
		}
    }
}

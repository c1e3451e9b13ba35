using System;

namespace velleza
{
	public class SoundEffect
	{
		private int _id;

		internal SoundEffect(int id)
		{
			_id = id;
		}

		public void Play(float volume, bool loop, float rate, float pan)
		{
			Audio._pool.Play(_id, volume * Math.Min(1, 1 - pan), volume * Math.Min(1, 1 + pan), 1, loop ? -1 : 0, rate);
		}
	}
}

/*
 * Plays a numbered image sequence on an Image parent by changing its Src to ImageName followed by
 * a frame number. The starting frame is random unless Index is given.
 */
using System;
using velleza.util;

namespace velleza.behaviour {
	public class SpriteSheetBehaviour : Behaviour {
		public string ImageName;
		public int Start;
		public int Count;
		
		private int CurrentIndex;
		private Image Img;
		public float FPS = 24;
		public int Index = -1;
		
		override public void init() {
			base.init();
			// -1 means "not chosen", so a random starting frame is drawn. The parent must be an
			// Image, because Img is used without a null check.
			if (Index == -1) Index = velleza.util.Random.Int(Start, Start + Count);
			CurrentIndex = Index;
			Img = parent as Image;
			Img.Src = ImageName + Index;
		}
		
		override public bool update(float time) {
			// The elapsed time becomes a frame count, shifted by Index and wrapped into Count
			// frames. Example: FPS 24, Start 0, Count 5, Index 2, time 500 gives 2 + 12 = 14, and
			// 14 % 5 = 4. Src changes only when the frame changes.
			var i = (int)((Index + time / (1000.0f / FPS)) % Count) + Start;
			if (i != CurrentIndex) {
				Img.Src = ImageName + (CurrentIndex = i);
			}
			return true;
		}
	}
}

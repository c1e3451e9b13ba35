/*
 * Provides a sprite that lays itself out inside its parent using min and max size limits, margins,
 * snapping to an edge or centre, and stretching to the parent's size. Size and layout setters mark
 * content invalid and pass that up to the nearest Group2D ancestor. InvalidateContent then
 * resolves the percentage width limit, stretch, RebuildContent and snap, in that order. Named
 * animations can be registered and played across a subtree of UISprites.
 */
using System;
using OpenTK;
using velleza.layout;
using velleza.geom;

namespace velleza
{
	public class UISprite : Sprite2D
	{
		public enum SnapEnum
		{
			NoSnap, TopLeft, TopCenter, TopRight, CenterRight, BottomRight, BottomCenter, BottomLeft, CenterLeft, Center
		}

		public enum DirectionEnum {
			None, Horizontal, Vertical, Both 
		}

		public enum AlignEnum {
			Left, Center, Right, Top, Bottom
		}

		private bool _Hidden;
		/// <summary>
		/// Keeps Visible as the inverse of Hidden and re-lays out only the nearest Group2D
		/// ancestor.
		/// </summary>
		public bool Hidden
		{
			get { return _Hidden; }
			set {
				if (value != _Hidden)
				{
					_Hidden = value;
					Visible = !value;
					for (var sp = this.Parent; sp != null; sp = sp.Parent)
						if (sp is Group2D)
						{
							(sp as Group2D).MarkContentInvalid();
							break;
						}
				}
			}
		}

		internal int _marginX, _marginY;
		/// <summary>
		/// Size measured from the content, kept apart from the explicitly set _Width and _Height;
		/// the natural size is whichever of the two is larger.
		/// </summary>
		internal float _ContentWidth, _ContentHeight;

		internal float ContentWidth
		{
			get { return _ContentWidth; }
			set {
				if (value != _ContentWidth) {
					_ContentWidth = value;
					this.setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
				}
			}
		}

		internal float ContentHeight
		{
			get { return _ContentHeight; }
			set {
				if (value != _ContentHeight)
				{
					_ContentHeight = value;
					this.setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
				}
			}
		}

		private float _MinWidth, _MinHeight, _MaxWidth, _MaxHeight, _MaxWidthPercent;
		internal float _Width, _Height; //These are set fields

		internal SnapEnum _Snap;
		internal DirectionEnum _Stretch;

		public UISprite()
		{
			this.setFlags (INTERACTIVE | INTERACTIVE_CHILD);
		}

		/// <summary>
		/// "10 20" gives marginX 10 and marginY 20, "8" gives 8 for both, and null or empty gives 0
		/// for both.
		/// </summary>
		public string Margin
		{
			set {
				if (string.IsNullOrEmpty(value))
					_marginY = _marginX = 0;
				else {
					var tv = value.Split(" ");
					_marginX = tv[0].ToInt ();
					if (tv.Length > 1)
						_marginY = tv[1].ToInt ();
					else
						_marginY = _marginX;
				}
				MarkContentInvalid ();
			}
		}

		public float MinWidth
		{
			get { return _MinWidth; }
			set {
				if (value != _MinWidth) {
					_MinWidth = value;
          			clamp ();
					MarkContentInvalid ();
				}
			}
		}

		public float MinHeight
		{
			get { return _MinHeight; }
			set {
				if (value != _MinHeight) {
					_MinHeight = value;
					clamp ();
					MarkContentInvalid ();
				}
			}
		}

		public float MaxWidth
		{
			get { return _MaxWidth; }
			set {
				if (value != _MaxWidth) {
					_MaxWidth = value;
					clamp ();
					MarkContentInvalid ();
				}
			}
		}

		public float MaxHeight
		{
			get { return _MaxHeight; }
			set {
				if (value != _MaxHeight) {
					_MaxHeight = value;
					clamp ();
					MarkContentInvalid ();
				}
			}
		}

		public float MaxWidthPercent
		{
			get { return _MaxWidthPercent; }
			set {
				if (value != _MaxWidthPercent)
				{
					_MaxWidthPercent = value;
					MarkContentInvalid ();
				}
			}
		}

		public float Width
		{
			get { return _Width; }
			set {
				if (value != _Width) {
					_Width = value;
					clamp ();
					this.setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
					MarkContentInvalid ();
				}
			}
		}

		public float Height
		{
			get { return _Height; }
			set {
				if (value != _Height) {
					_Height = value;
					clamp ();
					this.setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
					MarkContentInvalid ();
				}
			}
		}

		public SnapEnum Snap
		{
			// Repositions at once only when content is valid and there is a parent; otherwise
			// InvalidateContent applies the snap later.
			set {
				_Snap = value;
				if (!hasFlags (CONTENT_INVALID) && this.Parent != null)
					updateSnap ();
			}
			get { return _Snap; }
		}

		/// <summary>
		/// Positions against the parent's natural size with margins always added. For Right and
		/// Bottom that means a negative margin is needed to inset the sprite.
		/// </summary>
		internal virtual void updateSnap()
		{
			switch (_Snap)
			{
			case SnapEnum.NoSnap:
				return;
			case SnapEnum.TopLeft:
				Left = _marginX;
				Top = _marginY;
				break;
			case SnapEnum.TopCenter:
				Top = _marginY;
				X = Parent.GetNaturalWidth() / 2 + _marginX;
				break;
			case SnapEnum.TopRight:
				// Example: with a parent 400 wide and marginX -10, Right becomes 390.
				Right = Parent.GetNaturalWidth() + _marginX;
				Top = _marginY;
				break;
			case SnapEnum.CenterRight:
				Y = Parent.GetNaturalHeight() / 2 + _marginY;
				Right = Parent.GetNaturalWidth() + _marginX;
				break;
			case SnapEnum.BottomRight:
				Bottom = Parent.GetNaturalHeight() + _marginY;
				Right = Parent.GetNaturalWidth() + _marginX;
				break;
			case SnapEnum.BottomCenter:
				Bottom = Parent.GetNaturalHeight() + _marginY;
				X = Parent.GetNaturalWidth() / 2 + _marginX;
				break;
			case SnapEnum.BottomLeft:
				Bottom = Parent.GetNaturalHeight() + _marginY;
				Left = _marginX;
				break;
			case SnapEnum.CenterLeft:
				Y = Parent.GetNaturalHeight() / 2 + _marginY;
				Left = _marginX;
				break;
			case SnapEnum.Center:
				Y = Parent.GetNaturalHeight() / 2 + _marginY;
				X = Parent.GetNaturalWidth() / 2 + _marginX;
				break;
			}
		}

		public DirectionEnum Stretch
		{
			set {
				_Stretch = value;
				MarkContentInvalid ();
			}
			get { return _Stretch; }
		}

		/// <summary>
		/// Goes through the Width and Height setters, so the values are clamped and invalidation is
		/// raised again. A parent is needed whenever Stretch is not None.
		/// </summary>
		internal virtual void updateStretch()
		{
			switch (_Stretch)
			{
			case DirectionEnum.None:
				return;
			case DirectionEnum.Horizontal:
				Width = Parent.GetNaturalWidth ();
			break;
			case DirectionEnum.Vertical:
				Height = Parent.GetNaturalHeight ();
			break;
			case DirectionEnum.Both:
				Width = Parent.GetNaturalWidth ();
				Height = Parent.GetNaturalHeight ();
			break;
			}
		}

		/// <summary>
		/// A limit of 0 or less means no limit. Max is applied after min, so it wins on conflict:
		/// min 50, max 40 and width 30 end as 40.
		/// </summary>
		internal void clamp() {
			if (_MinWidth > 0 && _Width < _MinWidth)
				_Width = _MinWidth;
			if (_MinHeight > 0 && _Height < _MinHeight)
				_Height = _MinHeight;
			if (_MaxWidth > 0 && _Width > _MaxWidth)
				_Width = _MaxWidth;
			if (_MaxHeight > 0 && _Height > _MaxHeight)
				_Height= _MaxHeight;
		}
		
		public override float GetNaturalWidth()
		{
			// Example: Width 100 with ContentWidth 140 gives 140.
			return Mathf.Max(_Width, _ContentWidth);
		}

		public override float GetNaturalHeight()
		{
			return Mathf.Max(_Height, _ContentHeight);
		}

		/// <summary>
		/// Only the nearest Group2D ancestor is notified; groups further up are reached only if
		/// that group passes it on.
		/// </summary>
		public override void MarkContentInvalid()
		{
			base.MarkContentInvalid ();
			for (var sp = this.Parent; sp != null; sp = sp.Parent)
				if (sp is Group2D) {
					(sp as Group2D).MarkContentInvalid();
					break;
				}
		}
			
		public override void InvalidateContent() {
			if (_MaxWidthPercent > 0 && Parent != null)
			{
				// With a parent 800 wide and MaxWidthPercent 25, _MaxWidth becomes 200. It is
				// written directly, so the MaxWidth setter's invalidation does not run.
				_MaxWidth = Parent.GetNaturalWidth() * _MaxWidthPercent / 100;
				clamp ();
			}
			updateStretch ();
			RebuildContent ();
			// Snap runs after stretch and RebuildContent, so it places the sprite using sizes that
			// are already settled.
			updateSnap ();
			OnInvalidate?.Invoke(this);
		}
            
        public virtual void RebuildContent()
        {
        }

        public Action<Sprite2D> OnInvalidate;
        public Map<string, Animation> Animations;

        public void AddAnimation(Animation anim) 
        {
            // A comma-separated name registers the same animation under each name, and a later
            // animation with the same name replaces the earlier one. Animations with a null name
            // are ignored.
            if (anim != null && anim.Name != null) {
                if (Animations == null)
                    Animations = new Map<string, Animation>();
                var nl = anim.Name.Split(",");
                foreach (var n in nl) {
                    Animations[n] = anim;                
                }
            }
        }
            
        /// <summary>
        /// Plays each enabled named animation on this sprite, then recurses only into children that
        /// are UISprites, so subtrees under other sprite types are not reached. Returns the longest
        /// duration: 0.3 and 0.5 give 0.5.
        /// </summary>
        public float PlayAnimation(string[] names, bool queue = false) {
            float dl = 0;
            if (Animations != null)
                foreach (var n in names) {
                    if (Animations.TryGetValue(n, out var a) && a.Enabled) {
                        a.Play(this, null, 1, queue);
                        dl = Mathf.Max(dl, a.Duration(this));
                    }
                }
            for (var c = FirstChild; c != null; c = c.Next) {
                if (c is UISprite) {
                    dl = Mathf.Max((c as UISprite).PlayAnimation(names, queue), dl);
                }
            }
            return dl;
        }

        /// <summary>
        /// Both setters take comma-separated names; QueueAnimation passes queue as true. Both
        /// getters always return an empty string.
        /// </summary>
        public string Animation { get => ""; set { if (value != null) PlayAnimation(value.Split(",")); } }
        public string QueueAnimation { get => ""; set { if (value != null) PlayAnimation(value.Split(","), true); } }
    }
}

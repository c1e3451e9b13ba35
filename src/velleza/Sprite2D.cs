/*
 * Builds a 2D display tree in which each node holds position, rotation, scale, skew, pivot and
 * alpha, plus animation offsets that the public getters add to the base values. Children of a node
 * form a doubly linked list sorted by ascending depth. Drawing walks that list forward, and hit
 * testing walks it backward so the topmost child is tested first. Transform setters only raise
 * dirty bits in the shared _flags word; GetLocalMatrix, GetWorldMatrix and GetViewMatrix rebuild
 * lazily and compare update counters to notice when a parent changed. Behaviours sit in a singly
 * linked list that UpdateBehaviours runs each tick, unlinking removed entries before it recurses
 * into the children.
 */
using System;
using System.Collections.Generic;
using velleza.geom;
using velleza.behaviour;

namespace velleza
{
    public class Sprite2D
    {
        #region FLAGS

        /// <summary>
        /// True when any bit of mask is set, not all of them: hasFlags(VISIBLE | INTERACTIVE) is
        /// true when only VISIBLE is set.
        /// </summary>
        public bool hasFlags(int mask)
        {
            return (_flags & mask) != 0;
        }
        /// <summary>
        /// Raw bit access that bypasses the property setters, so setting or clearing VISIBLE here
        /// leaves RENDERABLE as it was, unlike the Visible setter.
        /// </summary>
        public void setFlags(int mask)
        {
            _flags |= mask;
        }
        public void clearFlags(int mask)
        {
            _flags &= ~mask;
        }

        /// <summary>
        /// Each constant is a distinct power of two so they combine in _flags; the three *_DIRTY
        /// bits tell the matrix getters which parts must be rebuilt.
        /// </summary>
        public const int VISIBLE = 1;
        public const int INTERACTIVE = 2;
        public const int LOCAL_MATRIX_DIRTY = 4;
        public const int VIEW_MATRIX_DIRTY = 8;
        public const int INTERACTIVE_CHILD = 16;
        public const int ROT_SKEW_DIRTY = 32;
        public const int IN_STAGE = 64;
        public const int CONTENT_INVALID = 128;
        public const int RENDERABLE = 256;
        public const int DISPOSED = 512;
        public const int STOP_PROPAGATION = 1024;
        public const int HIDES_SCENE = 2048;
        public const int STAY_ON_TOP = 4096;
        public const int STRETCH_ZERO = 8192;
        public const int HIDE_LOW_FPS = 16384;
        public const int DONT_DRAW = 32768;
        #endregion

        /// <summary>
        /// Holds every boolean state of the sprite; the constructor starts it with VISIBLE,
        /// RENDERABLE and all three dirty bits set.
        /// </summary>
        internal int _flags;

        /// <summary>
        /// Depth tiers: because siblings are kept in ascending _Depth order, a child at
        /// DEPTH_TOOLTIP sits after any sibling at DEPTH_DIALOG or DEPTH_SCENE, so it is drawn
        /// later and hit-tested earlier.
        /// </summary>
        public const int DEPTH_SCENE = 0x0000;
        public const int DEPTH_DIALOG = 100;
        public const int DEPTH_TOOLTIP = 1000;

        /// <summary>
        /// Shared by every sprite, so the point written by one Contains call is overwritten by the
        /// next one and must not be kept.
        /// </summary>
        private static Point2D _scratchPoint = new Point2D(0, 0);

        public int FlowSpacing = 0;
        /// <summary>
        /// Flag-backed property: the getter tests one bit, and the setter ORs the bit in or masks
        /// it out; HideLowFPS and StayOnTop below, and the interaction properties further down,
        /// follow the same pattern.
        /// </summary>
        public bool HideScene
        {
            get
            {
                return (_flags & HIDES_SCENE) != 0;
            }
            set
            {
                if (value)
                {
                    _flags |= HIDES_SCENE;
                    return;
                }
                _flags &= ~HIDES_SCENE;
            }
        }

        public bool HideLowFPS
        {
            get
            {
                return (_flags & HIDE_LOW_FPS) != 0;
            }
            set
            {
                if (value)
                {
                    _flags |= HIDE_LOW_FPS;
                    return;
                }
                _flags &= ~HIDE_LOW_FPS;
            }
        }
        public bool StayOnTop
        {
            get
            {
                return (_flags & STAY_ON_TOP) != 0;
            }
            set
            {
                if (value)
                {
                    _flags |= STAY_ON_TOP;
                    return;
                }
                _flags &= ~STAY_ON_TOP;
            }
        }




        /// <summary>
        /// _localMatrix caches the parent-relative transform and is rebuilt by GetLocalMatrix when
        /// LOCAL_MATRIX_DIRTY is set; _worldMatrix caches the product of the parent's world matrix
        /// and the local matrix.
        /// </summary>
        internal Matrix2D _localMatrix;
        internal Matrix2D _worldMatrix;

        /// <summary>
        /// Base transform values; the public getters return each of these plus the matching _Anim
        /// offset, so an animation can shift a sprite without overwriting its base pose.
        /// </summary>
        private float _X;
        private float _Y;


        private float _Rotation;
        internal float _ScaleX;
        internal float _ScaleY;
        private float _PivotX;
        private float _PivotY;

        private float _SkewX;
        private float _SkewY;
        private float _Alpha;

        /// <summary>
        /// _viewMatrix is built along the _Parent chain only; each rebuild bumps
        /// _viewMatrixUpdateCount, and children compare their _parentViewMatrixUpdateCount with it
        /// to detect that they must rebuild too.
        /// </summary>
        Matrix2D _viewMatrix;
        int _viewMatrixUpdateCount;
        int _parentViewMatrixUpdateCount;
        /// <summary>
        /// GetWorldMatrix recomputes only when a sprite's _frameVersion differs from this static
        /// stamp; each transform setter writes 0 into _frameVersion, so the sprite no longer
        /// matches a nonzero stamp.
        /// </summary>
        public static int _globalFrameVersion = 0;
        /// <summary>
        /// Incremented on every local or world rebuild; a child stores its parent's value in
        /// _parentMatrixUpdateCount and recomposes its world matrix when the two differ.
        /// </summary>
        internal int _matrixUpdateCount;
        internal int _parentMatrixUpdateCount;
        internal int _parentTransformVersion;
        internal int _transformVersion;

        public int BatchOrder;
        internal Sprite2D BatchNext;

        public Matrix3D ColorTransform;

        /// <summary>
        /// The getter adds the animation offset, but the setter compares and stores only the base
        /// value. With _X = 10 and _AnimX = 5, X reads 15; assigning X = 15 stores _X = 15, and X
        /// then reads 20.
        /// </summary>
        public float X
        {
            get { return (_X + _AnimX); }
            set
            {
                if (_X != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _X = value;
                    _frameVersion = 0;
                }
            }
        }

        public float Y
        {
            get { return (_Y + _AnimY); }
            set
            {
                if (_Y != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _Y = value;
                    _frameVersion = 0;
                }
            }
        }

        /// <summary>
        /// Rotation is in degrees, the unit LookAt writes. A change also raises ROT_SKEW_DIRTY so
        /// GetLocalMatrix recomputes the rotation and skew part, which position, scale and pivot
        /// changes leave cached.
        /// </summary>
        public float Rotation
        {
            get { return (_Rotation + _AnimRotation); }
            set
            {
                if (_Rotation != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | ROT_SKEW_DIRTY | VIEW_MATRIX_DIRTY;;
                    _Rotation = value;
                    _frameVersion = 0;
                }
            }
        }
        public float ScaleX
        {
            get { return (_ScaleX + _AnimScaleX); }
            set
            {
                if (_ScaleX != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _ScaleX = value;
                    _frameVersion = 0;
                }
            }
        }

        public float ScaleY
        {
            get { return (_ScaleY + _AnimScaleY); }
            set
            {
                if (_ScaleY != value)
                {
                    _ScaleY = value;
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _frameVersion = 0;
                }
            }
        }
        /// <summary>
        /// The getter returns only the base _ScaleX, with no animation offset and ignoring ScaleY.
        /// The setter goes through both axis setters, so the dirty bits are raised.
        /// </summary>
        public float Scale
        {
            get { return _ScaleX; }
            set { ScaleX = ScaleY = value; }
        }
        /// <summary>
        /// A fraction of the natural size: GetLocalMatrix passes PivotX * GetNaturalWidth(), so the
        /// default 0.5 on a 200-wide sprite places the pivot 100 units in. Pivots have no animation
        /// offset.
        /// </summary>
        public float PivotX
        {
            get { return (_PivotX); }
            set
            {
                if (_PivotX != value)
                {
                    _PivotX = value;
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _frameVersion = 0;
                }
            }
        }
        public float PivotY
        {
            get { return (_PivotY); }
            set
            {
                if (_PivotY != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _PivotY = value;
                    _frameVersion = 0;
                }
            }
        }
        public float SkewX
        {
            get { return (_SkewX + _AnimSkewX); }
            set
            {
                if (_SkewX != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | ROT_SKEW_DIRTY | VIEW_MATRIX_DIRTY;;
                    _SkewX = value;
                    _frameVersion = 0;
                }
            }
        }
        public float SkewY
        {
            get { return (_SkewY + _AnimSkewY); }
            set
            {
                if (_SkewY != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | ROT_SKEW_DIRTY | VIEW_MATRIX_DIRTY;;
                    _SkewY = value;
                    _frameVersion = 0;
                }
            }
        }

        /// <summary>
        /// Alpha does not touch the matrix flags. While the sprite is on stage, a change is pushed
        /// into _worldAlpha down the subtree at once; off stage, AddChild recomputes world alpha
        /// when the sprite enters the stage.
        /// </summary>
        public float Alpha
        {
            get { return (_Alpha + _AnimAlpha); }
            set
            {
                if (value != _Alpha)
                {
                    _Alpha = value;
                    if ((_flags & IN_STAGE) != 0)
                    {
                        _UpdateWorldAlpha();
                    }
                }
            }
        }
        /// <summary>
        /// Additive animation offsets, read by the public transform getters together with the base
        /// values.
        /// </summary>
        float _AnimX;
        float _AnimY;
        float _AnimRotation;
        float _AnimScaleX;
        float _AnimScaleY;
        float _AnimSkewX;
        float _AnimSkewY;
        float _AnimAlpha;
        public Animation ShowAnimation;
        internal int AnimationState;

        #region Animations properties

        /// <summary>
        /// Animation offsets feed the same matrices as the base values, so each setter raises the
        /// same dirty bits as its base counterpart.
        /// </summary>
        public float AnimX
        {
            get { return _AnimX; }
            set
            {
                if (_AnimX != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;;
                    _AnimX = value;
                    _frameVersion = 0;
                }
            }
        }
        public float AnimY
        {
            get { return _AnimY; }
            set
            {
                if (_AnimY != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _AnimY = value;
                    _frameVersion = 0;
                }
            }
        }
        public float AnimRotation
        {
            get { return _AnimRotation; }
            set
            {
                if (_AnimRotation != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | ROT_SKEW_DIRTY | VIEW_MATRIX_DIRTY;;
                    _AnimRotation = value;
                    _frameVersion = 0;
                }
            }
        }
        public float AnimScaleX
        {
            get { return _AnimScaleX; }
            set
            {
                if (_AnimScaleX != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;;
                    _AnimScaleX = value;
                    _frameVersion = 0;
                }
            }
        }
        public float AnimScaleY
        {
            get { return _AnimScaleY; }
            set
            {
                if (_AnimScaleY != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;
                    _AnimScaleY = value;
                    _frameVersion = 0;
                }
            }
        }
        /// <summary>
        /// The getter reads only the X offset; the setter assigns both axes through their setters.
        /// </summary>
        public float AnimScale
        {
            get { return _AnimScaleX; }
            set { AnimScaleX = AnimScaleY = value; }
        }
        public float AnimSkewX
        {
            get { return _AnimSkewX; }
            set
            {
                if (_AnimSkewX != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | ROT_SKEW_DIRTY | VIEW_MATRIX_DIRTY;;
                    _AnimSkewX = value;
                    _frameVersion = 0;
                }
            }
        }
        public float AnimSkewY
        {
            get { return _AnimSkewY; }
            set
            {
                if (_AnimSkewY != value)
                {
                    _flags |= LOCAL_MATRIX_DIRTY | ROT_SKEW_DIRTY | VIEW_MATRIX_DIRTY;;
                    _AnimSkewY = value;
                    _frameVersion = 0;
                }
            }
        }
        public float AnimAlpha
        {
            get { return _AnimAlpha; }
            set
            {
                if (value != _AnimAlpha)
                {
                    _AnimAlpha = value;
                    if ((_flags & IN_STAGE) != 0)
                    {
                        _UpdateWorldAlpha();
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Write-only "x,y" parser. An empty field leaves that coordinate unchanged, so ",20" sets
        /// only Y to 20 and "5" sets only X to 5; null does nothing.
        /// </summary>
        public string Position
        {
            set
            {
                if (value != null)
                {
                    string[] v = value.Split(',');
                    if (v.Length > 0 && v[0].Length > 0)
                    {
                        this.X = v[0].ToFloat();
                    }
                    if (v.Length > 1 && v[1].Length > 0)
                    {
                        this.Y = v[1].ToFloat();
                    }
                }
            }
        }
        /// <summary>
        /// Same "x,y" format as Position, applied to the pivot fractions.
        /// </summary>
        public string Pivot
        {
            set
            {
                if (value != null)
                {
                    string[] v = value.Split(',');
                    if (v.Length > 0 && v[0].Length > 0)
                    {
                        this.PivotX = v[0].ToFloat();
                    }
                    if (v.Length > 1 && v[1].Length > 0)
                    {
                        this.PivotY = v[1].ToFloat();
                    }
                }
            }
        }
        /// <summary>
        /// Same "x,y" format as Position, applied to the skew values.
        /// </summary>
        public string Skew
        {
            set
            {
                if (value != null)
                {
                    string[] v = value.Split(',');
                    if (v.Length > 0 && v[0].Length > 0)
                    {
                        this.SkewX = v[0].ToFloat();
                    }
                    if (v.Length > 1 && v[1].Length > 0)
                    {
                        this.SkewY = v[1].ToFloat();
                    }
                }
            }
        }

        /// <summary>
        /// Structural parent, maintained by AddChild and the Remove methods. The Parent setter only
        /// assigns the field, so assigning it directly does not link or unlink any child list.
        /// </summary>
        internal Sprite2D _Parent;
        public Sprite2D Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                _Parent = value;
            }
        }

        /// <summary>
        /// Overrides Parent as the transform source for GetWorldMatrix only; GetViewMatrix, alpha
        /// and hit testing still follow _Parent. On a change, the stored parent counter is cleared
        /// and the local matrix is marked dirty, so the next world rebuild recomposes against the
        /// new source.
        /// </summary>
        Sprite2D _TransformParent = null;
        public Sprite2D TransformParent
        {
            get { return _TransformParent; }
            set
            {
                if (value != _TransformParent)
                {
                    _TransformParent = value;
                    _parentMatrixUpdateCount = 0;
                    _flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;;
                }
            }
        }

        public int BlendMode;
        public bool Clipping;
        public bool PixelSnapping;

        /// <summary>
        /// Sibling links and list ends. The list stays sorted by ascending _Depth, and siblings of
        /// equal depth stay in insertion order because new ones go after existing equals.
        /// </summary>
        public Sprite2D Next;
        public Sprite2D Prev;
        public Sprite2D FirstChild;
        public Sprite2D LastChild;

        /// <summary>
        /// Behaviours are chained through their next field; AddBehaviour prepends, so the newest
        /// behaviour runs first.
        /// </summary>
        public Behaviour FirstBehaviour;
        public Behaviour LastBehaviour;

        public string Name;
        public string Tag;

        internal UInt32 _Color;
        int _Depth;
        /// <summary>
        /// VISIBLE and RENDERABLE are switched together: DrawChildren checks RENDERABLE, while
        /// HitTest and GlobalVisible check VISIBLE.
        /// </summary>
        public virtual bool Visible
        {
            get { return ((_flags & VISIBLE) != 0); }
            set
            {
                bool last = ((_flags & VISIBLE) != 0);

                if (value)
                    _flags |= VISIBLE | RENDERABLE;
                else
                    _flags &= ~(VISIBLE | RENDERABLE);
            }
        }

        /// <summary>
        /// True only if this sprite and every ancestor reached through Parent are visible; the
        /// recursion walks up to the root.
        /// </summary>
        public bool GlobalVisible
        {
            get
            {
                if (!Visible) return false;
                if (Parent != null)
                    return Parent.GlobalVisible;
                return Visible;
            }
        }

        public bool IsDisposed
        {
            get { return (_flags & DISPOSED) != 0; }
        }

        /// <summary>
        /// Raised by AddChild and lowered by RemoveChild and RemoveChildNoDispose; GetChild(index)
        /// uses it to clamp indexes.
        /// </summary>
        public int NumChildren
        {
            get;
            private set;
        }
        public virtual UInt32 Color
        {

            get { return _Color; }
            set
            {
                _Color = value;
            }
        }
        internal int _ArrivalOrder, _frameVersion;
        /// <summary>
        /// A new depth re-sorts the sprite within its parent by unlinking and relinking it, which
        /// puts it after any siblings that share the new depth. An unchanged value returns early,
        /// so order among equals is kept.
        /// </summary>
        public int Depth
        {
            get { return _Depth; }
            set
            {
                if (value == _Depth)
                    return;
                _Depth = value;
                if (Parent != null)
                {
                    Parent.UnlinkChild(this);
                    Parent.LinkChild(this);
                }
            }
        }
        /// <summary>
        /// A single static counter shared by all sprites: every AddChild stamps the child with the
        /// next value, so ArrivalOrder reflects add order across the whole tree.
        /// </summary>
        static int _GlobalArrivalOrder;
        public int ArrivalOrder
        {
            get { return _ArrivalOrder; }
        }
        /// <summary>
        /// Stores depth + initialDepth, so RefreshDepth(5, 100) gives 105. Unlike the Depth setter,
        /// it relinks even when the value is unchanged, which moves the sprite behind its
        /// equal-depth siblings.
        /// </summary>
        public void RefreshDepth(int depth, int initialDepth = 0)
        {
            depth += initialDepth;
            _Depth = depth;
            if (Parent != null)
            {
                Parent.UnlinkChild(this);
                Parent.LinkChild(this);
            }
        }

        #region interactive properties

        Rectangle2D _InteractiveZone;
        /// <summary>
        /// Parses "x,y,w,h" as integers and needs four comma-separated fields; null clears the
        /// zone. A width or height of -1 makes the zone reach the natural size, as worked out in
        /// ContainsLocal.
        /// </summary>
        public string InteractiveZone
        {
            set
            {
                if (value == null)
                {
                    _InteractiveZone = null;
                    return;
                }
                string[] t = value.Split(',');
                _InteractiveZone = new Rectangle2D(t[0].ToInt(), t[1].ToInt(), t[2].ToInt(), t[3].ToInt());
            }
        }
        public Rectangle2D _ClipExtend;
        /// <summary>
        /// Same four-field "x,y,w,h" format as InteractiveZone; null clears it.
        /// </summary>
        public string ClipExtend
        {
            set
            {
                if (value == null)
                {
                    _ClipExtend = null;
                    return;
                }
                string[] t = value.Split(',');
                _ClipExtend = new Rectangle2D(t[0].ToInt(), t[1].ToInt(), t[2].ToInt(), t[3].ToInt());
            }
        }

        
		#endregion

        /// <summary>
        /// Defaults are scale 1, a centred pivot of 0.5, alpha 1 and color 0xffffff. All dirty bits
        /// start set, so the first matrix query composes from scratch.
        /// </summary>
        public Sprite2D()
        {
            _flags = VISIBLE | RENDERABLE | LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY | ROT_SKEW_DIRTY;
            _ScaleX = _ScaleY = 1;
            _PivotX = _PivotY = 0.5f;
            _Alpha = 1;
            this.BlendMode = 0;
            _Color = 0xffffff;
            _AllocateMatrices();
        }
        /// <summary>
        /// Matrices come from the Matrix2D.alloc pool; Dispose hands _localMatrix and _viewMatrix
        /// back through Matrix2D.release.
        /// </summary>
        internal virtual void _AllocateMatrices()
        {
            _localMatrix = Matrix2D.alloc();
            _worldMatrix = Matrix2D.alloc();
        }
        /// <summary>
        /// The base natural size is 0, so a plain Sprite2D contains no local point (localX &gt;= 0
        /// and localX &lt; 0 cannot both hold), and its pivot adds no offset.
        /// </summary>
        public virtual float GetNaturalWidth()
        {
            return 0;
        }
        public virtual float GetNaturalHeight()
        {
            return 0;
        }

        /// <summary>
        /// Maps a view-space point into local space through the inverse view matrix. When that
        /// inverse cannot be applied, the result is false without a bounds test.
        /// </summary>
        public bool Contains(float viewX, float viewY)
        {
            return
            GetViewMatrix().inverseTransform(viewX, viewY, _scratchPoint) &&
            ContainsLocal(_scratchPoint.x, _scratchPoint.y);
        }
        /// <summary>
        /// Bounds are half-open: [x, xmax) by [y, ymax). A width of -1 means xmax = naturalWidth +
        /// |x|. For zone "-10,0,-1,20" on a 100-wide sprite, x runs over [-10, 110) and y over [0,
        /// 20). Without a zone, the test uses the natural-size box from the origin.
        /// </summary>
        public virtual bool ContainsLocal(float localX, float localY)
        {
            if (_InteractiveZone != null)
            {
                var naturalWidth = this.GetNaturalWidth();
                var xmax = _InteractiveZone.width == -1 ? naturalWidth + Math.Abs(_InteractiveZone.x) : (_InteractiveZone.width + _InteractiveZone.x);
                var naturalHeight = this.GetNaturalHeight();
                var ymax = _InteractiveZone.height == -1 ? naturalHeight + Math.Abs(_InteractiveZone.y) : (_InteractiveZone.height + _InteractiveZone.y);
                return (localX >= _InteractiveZone.x && localX < xmax && localY >= _InteractiveZone.y && localY < ymax);
            }
            else
            {
                return (localX >= 0f && localX < GetNaturalWidth() && localY >= 0 && localY < GetNaturalHeight());
            }
        }

        /// <summary>
        /// Counts transitions into CONTENT_INVALID across all sprites; marking an already invalid
        /// sprite does not increment it.
        /// </summary>
        internal static int InvalidationCounter;
        /// <summary>
        /// HitTest skips a sprite only when neither bit is set, so a container that is not itself
        /// interactive but has InteractiveChildren still forwards hits.
        /// </summary>
        const int HITTABLE = INTERACTIVE | INTERACTIVE_CHILD;
        public virtual void MarkContentInvalid()
        {
            if ((_flags & CONTENT_INVALID) == 0)
            {
                _flags |= CONTENT_INVALID;
                InvalidationCounter++;
            }
        }
        /// <summary>
        /// Empty hook for subclasses; InvalidateContentIfRequired calls it once per invalidation
        /// and clears CONTENT_INVALID after it returns.
        /// </summary>
        public virtual void InvalidateContent()
        {

        }
        public void InvalidateContentIfRequired()
        {
            if ((_flags & CONTENT_INVALID) != 0)
            {
                InvalidateContent();
                _flags &= ~CONTENT_INVALID;
            }
        }

        /// <summary>
        /// The dirty bit is cleared up front. The rotation and skew part is recomputed only under
        /// ROT_SKEW_DIRTY. compose then uses the effective values (base plus animation) and a pivot
        /// in pixels, e.g. pivot 0.5 on a 200x100 sprite gives offsets 100 and 50. Both counters
        /// are bumped so world rebuilds notice the change.
        /// </summary>
        public virtual Matrix2D GetLocalMatrix()
        {
            if ((_flags & LOCAL_MATRIX_DIRTY) != 0)
            {
                _flags &= ~LOCAL_MATRIX_DIRTY;
                if ((_flags & ROT_SKEW_DIRTY) != 0)
                {
                    _localMatrix.updateRotAndSkew(Rotation, SkewX, SkewY);
                    _flags &= ~ROT_SKEW_DIRTY;
                }
                _localMatrix.compose(
                    X, Y,
                    ScaleX, ScaleY,
                    PivotX * GetNaturalWidth(), PivotY * GetNaturalHeight()
                    );
                _localMatrix.modifyCounter++;
                _matrixUpdateCount++;
            }
            return _localMatrix;
        }

        /// <summary>
        /// Rebuilds at most once per frame stamp. It takes TransformParent, or else Parent,
        /// recurses to get that parent's world matrix, and multiplies again only when the parent's
        /// update count or the local matrix's modifyCounter changed since the last product.
        /// </summary>
        public virtual Matrix2D GetWorldMatrix()
        {
            if (_frameVersion != _globalFrameVersion)
            {
                _frameVersion = _globalFrameVersion;
                Matrix2D localMat = GetLocalMatrix();
                var parent = this.TransformParent != null ? this.TransformParent : this.Parent;
                if (parent == null)
                    return localMat;
                Matrix2D m = parent.GetWorldMatrix();
                if (parent._matrixUpdateCount != _parentMatrixUpdateCount
                    || localMat.modifyCounter != _worldMatrix.modifyCounter
                )
                {
                    Matrix2D.multiply(m, localMat, _worldMatrix);
                    _parentMatrixUpdateCount = parent._matrixUpdateCount;
                    _worldMatrix.modifyCounter = localMat.modifyCounter;
                    _worldMatrix.CacheVersion++;
                    _matrixUpdateCount++;
                }
            }
            // With no parent of either kind, the local matrix already is the world matrix.
            return this.TransformParent == null && this.Parent == null ? GetLocalMatrix() : _worldMatrix;
        }

        /// <summary>
        /// Follows _Parent only. A root clones its local matrix into _viewMatrix, and a child
        /// multiplies its parent's view matrix by its own local matrix. The sprite's own child
        /// offset is then translated out, and the parent's counter is recorded for
        /// IsViewMatrixDirty.
        /// </summary>
        public Matrix2D GetViewMatrix()
        {
            if ((IsViewMatrixDirty()))
            {
                _viewMatrix = _Parent != null ?
                    Matrix2D.multiply(_Parent.GetViewMatrix(), GetLocalMatrix(), _viewMatrix)
                    : GetLocalMatrix().clone(_viewMatrix);

                float offsetX = GetChildOffsetX(), offsetY = GetChildOffsetY();
                if (offsetX != 0 || offsetY != 0)
                {
                    _viewMatrix.translate(-offsetX, -offsetY);
                }
                _flags &= ~VIEW_MATRIX_DIRTY;
                if (_Parent != null)
                    _parentViewMatrixUpdateCount = _Parent._viewMatrixUpdateCount;
                _viewMatrixUpdateCount++;
            }
            return _viewMatrix;
        }
        /// <summary>
        /// Dirty when this sprite's flag is set, when the parent has rebuilt since its counter was
        /// recorded, or when any ancestor is dirty; the check recurses to the root on every call.
        /// </summary>
        bool IsViewMatrixDirty()
        {
            if ((_flags & VIEW_MATRIX_DIRTY) != 0)
                return true;
            if (_Parent == null)
                return false;
            return (_parentViewMatrixUpdateCount != _Parent._viewMatrixUpdateCount || _Parent.IsViewMatrixDirty());
        }

        /// <summary>
        /// Only the corners (0,0) and (naturalWidth, naturalHeight) are run through the local
        /// matrix, and the box spans those two points in parent space.
        /// </summary>
        public void GetBounds(Rectangle2D @out)
        {
            var mat = GetLocalMatrix();
            Point2D u = mat.transform(0, 0);
            float ux = u.x, uy = u.y;
            u = mat.transform(GetNaturalWidth(), GetNaturalHeight());
            float vx = u.x, vy = u.y;
            @out.x = Math.Min(ux, vx);
            @out.y = Math.Min(uy, vy);
            @out.width = Math.Max(0, Math.Max(ux, vx) - @out.x);
            @out.height = Math.Max(0, Math.Max(uy, vy) - @out.y);
        }

        public void SetPosition(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Converts atan2 radians to degrees: from (0,0) toward (0,10), atan2(10,0) = π/2, which
        /// gives Rotation 90. The comparison uses X and Y including their animation offsets.
        /// </summary>
        public void LookAt(float x, float y)
        {
            Rotation = (float)Math.Atan2(y - Y, x - X) / (float)Math.PI * 180;
        }

        /// <summary>
        /// World alpha is the parent's world alpha times this sprite's effective alpha, pushed down
        /// the subtree: a parent at 0.5 and Alpha 0.5 gives 0.25. A sprite without a parent returns
        /// at once and keeps its current _worldAlpha.
        /// </summary>
        void _UpdateWorldAlpha()
        {
            if (_Parent == null)
                return;
            _worldAlpha = _Parent._worldAlpha * Alpha;
            for (var c = FirstChild; c != null; c = c.Next)
                c._UpdateWorldAlpha();
        }

        #region Position & direction properties

        /// <summary>
        /// Edges come from X or Y, the pivot fraction, the natural size and the absolute base
        /// scale, ignoring rotation and animated scale. X=100, pivot 0.5, width 40, scale 2 gives
        /// Left 60 and Right 140, and setting Left = 0 moves X to 40.
        /// </summary>
        public float Left { get { return this.X - this.PivotX * this.GetNaturalWidth() * Mathf.Abs(_ScaleX); } set { this.X = value + this.PivotX * this.GetNaturalWidth() * Mathf.Abs(_ScaleX); } }
        public float Top { get { return this.Y - this.PivotY * this.GetNaturalHeight() * Mathf.Abs(_ScaleY); } set { this.Y = value + this.PivotY * this.GetNaturalHeight() * Mathf.Abs(_ScaleY); } }
        public float Right { get { return this.X + (1 - this.PivotX) * this.GetNaturalWidth() * Mathf.Abs(_ScaleX); } set { this.X = value - (1 - this.PivotX) * this.GetNaturalWidth() * Mathf.Abs(_ScaleX); } }
        public float Bottom { get { return this.Y + (1 - this.PivotY) * this.GetNaturalHeight() * Mathf.Abs(_ScaleY); } set { this.Y = value - (1 - this.PivotY) * this.GetNaturalHeight() * Mathf.Abs(_ScaleY); } }



        #endregion
        public bool Interactive
        {
            get
            {
                return (_flags & INTERACTIVE) != 0;
            }
            set
            {
                if (value)
                {
                    _flags |= INTERACTIVE;
                    return;
                }
                _flags &= ~INTERACTIVE;
            }
        }
        public bool InteractiveChildren
        {
            get
            {
                return (_flags & INTERACTIVE_CHILD) != 0;
            }
            set
            {
                if (value)
                {
                    _flags |= INTERACTIVE_CHILD;
                    return;
                }
                _flags &= ~INTERACTIVE_CHILD;
            }
        }

        public bool StopPropagation
        {
            get
            {
                return (_flags & STOP_PROPAGATION) != 0;
            }
            set
            {
                if (value)
                {
                    _flags |= STOP_PROPAGATION;
                    return;
                }
                _flags &= ~STOP_PROPAGATION;
            }
        }

        /// <summary>
        /// Moves the child to the end of the list and copies the last child's depth, so the list
        /// stays sorted and later depth-based inserts respect the new position. Nothing happens if
        /// the child is already last.
        /// </summary>
        public void BringToTop(Sprite2D child)
        {
            if (child != null && child.Parent == this && child != LastChild && LastChild != null)
            {
                UnlinkChild(child);

                child._Depth = LastChild._Depth;

                LastChild.Next = child;
                child.Prev = LastChild;
                LastChild = child;
                LastChild.Next = null;
            }
        }

        /// <summary>
        /// Mirror of BringToTop: the child takes the first child's depth and becomes the head.
        /// </summary>
        public void BringToBottom(Sprite2D child)
        {
            if (child != null && child.Parent == this && child != FirstChild && FirstChild != null)
            {
                UnlinkChild(child);

                child._Depth = FirstChild._Depth;

                child.Next = FirstChild;
                FirstChild.Prev = child;
                FirstChild = child;
                FirstChild.Prev = null;
            }
        }

        /// <summary>
        /// Gives the child the target's depth and splices it immediately before the target; nothing
        /// moves when it already sits there.
        /// </summary>
        public void BringToBefore(Sprite2D child, Sprite2D target)
        {
            child._Depth = target.Depth;
            if (child != null && target != null && child.Parent == this &&
                target.Parent == this && child != target && target.Prev != child)
            {
                // The child is unlinked in place, the same way UnlinkChild does it.
                if (child.Prev == null)
                    FirstChild = FirstChild.Next;
                if (child.Next == null)
                    LastChild = LastChild.Prev;
                if (child.Prev != null)
                    child.Prev.Next = child.Next;
                if (child.Next != null)
                    child.Next.Prev = child.Prev;
                var prev = target.Prev;
                if (prev != null)
                    prev.Next = child;
                child.Prev = prev;
                child.Next = target;
                target.Prev = child;
                // When the target was the head, the moved child becomes the new head.
                if (target == FirstChild)
                {
                    FirstChild = child;
                    child.Prev = null;
                }
            }
        }
        /// <summary>
        /// X and Y are converted through global space from the old parent's system into the new
        /// parent's before detaching, while the old parent's view matrix is still valid. The child
        /// is moved without being disposed, and nothing happens when either parent is null or both
        /// are the same.
        /// </summary>
        public void ChangeParent(Sprite2D newParent, bool keepPosition = true)
        {
            if (Parent != null && newParent != null && Parent != newParent)
            {
                var local = Parent.ToCoordinateSystem(newParent, X, Y);
                Parent.RemoveChildNoDispose(this);
                newParent.AddChild(this);
                if (keepPosition)
                {
                    this.SetPosition(local.x, local.y);
                }
            }
        }

        /// <summary>
        /// Each child's Next is saved before RemoveChild disposes it, so the walk does not depend
        /// on the removed child's links.
        /// </summary>
        public void RemoveAllChildren()
        {
            var child = FirstChild;
            while (child != null)
            {
                var n = child.Next;
                RemoveChild(child);
                child = n;
            }
        }

        /// <summary>
        /// Fixes head and tail by checking the child's own links, so the child must already be in
        /// this list. Parent and NumChildren are left alone because callers relink right after.
        /// </summary>
        private void UnlinkChild(Sprite2D child)
        {
            if (child.Prev == null)
                FirstChild = FirstChild.Next;
            if (child.Next == null)
                LastChild = LastChild.Prev;
            if (child.Prev != null)
                child.Prev.Next = child.Next;
            if (child.Next != null)
                child.Next.Prev = child.Prev;
            child.Next = child.Prev = null;
        }
        /// <summary>
        /// Inserts while keeping depths ascending, with equal depths placed after the existing
        /// ones. For depths [0,5,5,10], inserting 5 stops the walk at 10 and lands between the
        /// second 5 and 10. Head and tail inserts take shortcuts.
        /// </summary>
        private void LinkChild(Sprite2D child)
        {
            if (FirstChild == null)
            {
                FirstChild = LastChild = child;
                child.Next = child.Prev = null;
            }
            else if (child._Depth < FirstChild._Depth)
            {
                child.Next = FirstChild;
                FirstChild.Prev = child;
                FirstChild = child;
                FirstChild.Prev = null;
            }
            else if (child._Depth >= LastChild._Depth)
            {
                LastChild.Next = child;
                child.Prev = LastChild;
                LastChild = child;
                LastChild.Next = null;
            }
			else
			{
				var del = FirstChild;
				while (del != null && child._Depth >= del._Depth)
					del = del.Next;
				var prev = del.Prev;
				if (prev != null)
					prev.Next = child;
				child.Prev = prev;
				child.Next = del;
				del.Prev = child;
			}
        }
        /// <summary>
        /// Detaches every child without disposing it, saving Next before each removal.
        /// </summary>
        public void RemoveAllChildrenNoDispose()
        {
            var child = FirstChild;
            while (child != null)
            {
                var n = child.Next;
                RemoveChildNoDispose(child);
                child = n;
            }
        }

        /// <summary>
        /// Unlinks the child, clears its parent and links, lowers the count and then fires
        /// OnRemoved with the old parent. A child belonging to another parent is ignored.
        /// </summary>
        public virtual void RemoveChildNoDispose(Sprite2D child)
        {
            if (child == null || child.Parent != this)
                return;
            if (child.Prev == null)
                FirstChild = FirstChild.Next;
            if (child.Next == null)
                LastChild = LastChild.Prev;
            if (child.Prev != null)
                child.Prev.Next = child.Next;
            if (child.Next != null)
                child.Next.Prev = child.Prev;
            child.Parent = null;
            child.Next = child.Prev = null;
            --NumChildren;
            if (child.OnRemoved != null)
                child.OnRemoved(this);
        }

        /// <summary>
        /// Same unlinking as RemoveChildNoDispose. OnRemoved fires before Dispose, so the handler
        /// still sees a live sprite; Parent is already null, so Dispose does not try to detach the
        /// child again.
        /// </summary>
        public virtual void RemoveChild(Sprite2D child,bool afterAnimation = false)
        {
            if (child == null || child.Parent != this)
                return;
            if (child.Prev == null)
                FirstChild = FirstChild.Next;
            if (child.Next == null)
                LastChild = LastChild.Prev;
            if (child.Prev != null)
                child.Prev.Next = child.Next;
            if (child.Next != null)
                child.Next.Prev = child.Prev;
            child.Parent = null;
            --NumChildren;
            if (child.OnRemoved != null)
                child.OnRemoved(this);
            child.Dispose();
        }

        /// <summary>
        /// Searches direct children only and removes the first match, disposing it.
        /// </summary>
        public void RemoveChildByName(string name)
        {
            var child = GetChildByName(name);
            if (child != null)
                RemoveChild(child);
        }

        /// <summary>
        /// Goes through the parent's RemoveChild, so the sprite is disposed; at the root it does
        /// nothing.
        /// </summary>
        public void RemoveSelf()
        {
            if (Parent != null)
                Parent.RemoveChild(this);
        }

        /// <summary>
        /// A child already under this parent is ignored, so re-adding does not re-sort it.
        /// Otherwise it is detached from its old parent without disposal, inserted in depth order
        /// as LinkChild does, and stamped with an arrival number. If this sprite is on stage, world
        /// alpha and stage entry (Init, OnInit) run for the child; its matrices are marked dirty
        /// and OnAdded fires last.
        /// </summary>
        public virtual void AddChild(Sprite2D child)
        {
            if (child == null || child.Parent == this)
                return;

            if (child.Parent != null)
                child.Parent.RemoveChildNoDispose(child);

            child.Next = null;
            child.Parent = this;
            if (FirstChild == null)
            {
                FirstChild = LastChild = child;
                child.Prev = null;
            }
            else if (child._Depth < FirstChild._Depth)
            {
                child.Next = FirstChild;
                FirstChild.Prev = child;
                FirstChild = child;
                FirstChild.Prev = null;
            }
            else if (child._Depth >= LastChild._Depth)
            {
                LastChild.Next = child;
                child.Prev = LastChild;
                LastChild = child;
                LastChild.Next = null;
            }
            else
            {
                var del = FirstChild;
                while (del != null && child._Depth >= del._Depth)
                    del = del.Next;

                var prev = del.Prev;
                if (prev != null)
                    prev.Next = child;
                child.Prev = prev;
                child.Next = del;
                del.Prev = child;
            }
            child._ArrivalOrder = _GlobalArrivalOrder++;
            ++NumChildren;
            if ((_flags & IN_STAGE) != 0)
            {
                child._UpdateWorldAlpha();
                child.SetInStage();
            }
            child._flags |= LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY;

            if (child.OnAdded != null)
                child.OnAdded();
        }
        /// <summary>
        /// Depth-first pre-order: a match deep under an earlier sibling is found before a later
        /// direct child with the same name.
        /// </summary>
        public Sprite2D GetChildByNameRecursive(string name)
        {
            var c = this.FirstChild;
            while (c != null)
            {
                if (c.Name == name)
                    return c;
                var r = c.GetChildByNameRecursive(name);
                if (r != null)
                    return r;
                c = c.Next;
            }
            return null;
        }

        public T GetChildByNameRecursive<T>(string name) where T : Sprite2D
        {
            return GetChildByNameRecursive(name) as T;
        }

        /// <summary>
        /// Returns the first direct child whose Name equals name by string content, or null.
        /// </summary>
        public Sprite2D GetChildByName(string name)
        {
            var c = this.FirstChild;
            while (c != null && c.Name != name)
                c = c.Next;
            return c;
        }

        public T GetChildByName<T>(string name) where T : Sprite2D
        {
            return GetChildByName(name) as T;
        }

        /// <summary>
        /// Returns the first direct child assignable to T, walking in depth order.
        /// </summary>
        public T GetChild<T>() where T : Sprite2D
        {
            var c = this.FirstChild;
            while (c != null)
            {
                if (c is T)
                    return (T)c;
                c = c.Next;
            }
            return null;
        }

        /// <summary>
        /// All direct children are checked before any recursion, so a direct child wins over deeper
        /// matches; the deeper search then goes child by child.
        /// </summary>
        public T GetChildRecursive<T>() where T : Sprite2D
        {
            var c = this.FirstChild;
            while (c != null)
            {
                if (c is T)
                    return (T)c;
                c = c.Next;
            }

            c = this.FirstChild;
            while (c != null)
            {
                var r = c.GetChildRecursive<T>();
                if (r != null)
                    return r;
                c = c.Next;
            }
            return null;
        }
        /// <summary>
        /// Appends every matching descendant, not this sprite itself, in pre-order into the
        /// caller's list.
        /// </summary>
        internal void GetChildByTagRecursive(string tag, List<Sprite2D> list)
        {
            var c = this.FirstChild;
            while (c != null)
            {
                if (c.Tag == tag)
                    list.Add(c);
                c.GetChildByTagRecursive(tag, list);
                c = c.Next;
            }
        }
        public List<Sprite2D> GetChildByTagRecursive(string tag)
        {
            var list = new List<Sprite2D>();
            GetChildByTagRecursive(tag, list);
            return list;
        }

        /// <summary>
        /// Indexes are clamped: index &lt;= 0 gives the first child and index &gt;= NumChildren the
        /// last. The cast uses as, so a child of another type yields null.
        /// </summary>
        public T GetChild<T>(int index) where T : Sprite2D
        {
            if (index <= 0)
                return FirstChild as T;
            if (index >= NumChildren)
                return LastChild as T;

            var c = this.FirstChild;
            while (c != null && index > 0)
            {
                c = c.Next;
                --index;
            }
            return c as T;
        }

        /// <summary>
        /// An already listed behaviour only gets its parent set again, so there are no duplicates.
        /// A new one is prepended and runs first in UpdateBehaviours.
        /// </summary>
        public void AddBehaviour(Behaviour b)
        {
            if (b == null)
            {
                return;
            }
            // look for existing behaviour
            var b2 = FirstBehaviour;
            while (b2 != null)
            {
                if (b2 == b)
                {
                    b2.parent = this;
                    return;
                }
                b2 = b2.next;
            }

            b.next = FirstBehaviour;
            FirstBehaviour = b;
            b.parent = this;
        }

        /// <summary>
        /// Only marks the behaviour; the next UpdateBehaviours pass unlinks it, and until then
        /// GetBehaviour can still return it.
        /// </summary>
        public void RemoveBehaviour(Behaviour b)
        {
            if (b != null)
            {
                b.markedForRemoval = true;
                b.isInterrupted = true;
            }
        }
        /// <summary>
        /// Already marked behaviours are skipped, so repeated calls remove successive instances of
        /// T.
        /// </summary>
        public T RemoveBehaviour<T>() where T : Behaviour
        {
            var b = FirstBehaviour;
            while (b != null)
            {
                if (!b.markedForRemoval && b is T)
                {
                    RemoveBehaviour(b);
                    return b as T;
                }
                b = b.next;
            }
            return null;
        }
        /// <summary>
        /// Returns the first T in the list, including one already marked for removal.
        /// </summary>
        public T GetBehaviour<T>() where T : Behaviour
        {
            var b = FirstBehaviour;
            while (b != null)
            {
                if (b is T)
                    return b as T;
                b = b.next;
            }
            return null;
        }
        public bool HasBehaviour<T>() where T : Behaviour
        {
            return GetBehaviour<T>() != null;
        }
        /// <summary>
        /// Requires both a matching Name and type T, and keeps searching past a name match of
        /// another type.
        /// </summary>
        public T GetBehaviour<T>(string name) where T : Behaviour
        {
            var b = FirstBehaviour;
            while (b != null)
            {
                if (b.Name == name)
                {
                    var t = b as T;
                    if (t != null)
                        return t;
                }
                b = b.next;
            }
            return null;
        }

        /// <summary>
        /// Starts at -1 so the first UpdateBehaviours call always records a state, firing OnShow if
        /// the sprite is visible then.
        /// </summary>
        int _visibleState = -1;
        /// <summary>
        /// OnShow fires when effective visibility (parent and self) switches on. Behaviours run
        /// even while the sprite is hidden. Each live behaviour gets the time elapsed since its
        /// startTime; returning false marks it, and the next pass unlinks it. The children are
        /// updated last, with this sprite's visibility passed down.
        /// </summary>
        public virtual void UpdateBehaviours(float time, bool isParentVisible)
        {
            var visible = (isParentVisible && Visible) ? 1 : 0;
            if (visible != _visibleState)
            {
                _visibleState = visible;
                if (visible == 1 && OnShow != null)
                {
                    OnShow(this);
                }
            }
            var b = FirstBehaviour;
            if (b != null)
            {
                Behaviour last = null;
                while (b != null)
                {
                    // last stays on the previous kept node so the removed one can be bridged over;
                    // removing the head advances FirstBehaviour instead.
                    if (b.markedForRemoval)
                    {
                        if (last != null)
                            last.next = b.next;
                        if (b == FirstBehaviour)
                            FirstBehaviour = FirstBehaviour.next;
                        b.parent = null;
                    }
                    else
                    {
                        // A behaviour whose parent was cleared, as Dispose does, stays linked but
                        // is not updated.
                        if (!b.markedForRemoval && b.parent != null)
                            if (!b.update(time - b.startTime))
                                b.markedForRemoval = true;
                        last = b;
                    }
                    b = b.next;
                }
            }

            var c = FirstChild;
            if (c != null)
            {
                bool isVisible = isParentVisible && Visible;
                while (c != null)
                {
                    c.UpdateBehaviours(time, isVisible);
                    c = c.Next;
                }
            }
        }

        public virtual void Draw()
        {
        }
        /// <summary>
        /// The DISPOSED flag makes a second call a no-op. The sprite detaches from its parent
        /// without disposal to avoid recursion, clears its behaviours' parents, and then removes
        /// and disposes children until FirstChild is null, since each RemoveChild advances the
        /// head. Its matrices go back to the pool.
        /// </summary>
        public virtual void Dispose()
        {
            if((_flags &DISPOSED) != 0)
                return;
            if (this.Parent != null)
            {
                this.Parent.RemoveChildNoDispose(this);
            }
            {
                var b = this.FirstBehaviour;
                while (b != null)
                {
                    b.parent = null;
                    b = b.next;
                }
            }

            {
                var c = this.FirstChild;
                while (this.FirstChild != null)
                {
                    this.RemoveChild(this.FirstChild);
                }
            }
            Matrix2D.release(_viewMatrix);
            Matrix2D.release(_localMatrix);
            _flags |= DISPOSED;
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Offsets the child space: HitTest adds them to the point before testing children, and
        /// GetViewMatrix translates by their negatives. The base value is 0.
        /// </summary>
        public virtual float GetChildOffsetX()
        {
            return 0;
        }
        public virtual float GetChildOffsetY()
        {
            return 0;
        }

        /// <summary>
        /// x and y are in the parent's space and are mapped into local space by the inverse local
        /// matrix; when that fails, the point stays unconverted. With Clipping, a point outside the
        /// zone or natural box rejects the whole subtree. Children are tested topmost first, and
        /// own bounds count only if Interactive.
        /// </summary>
        public Sprite2D HitTest(float x, float y)
        {
            if (!Visible || (_flags & HITTABLE) == 0)
                return null;
            Matrix2D loc = GetLocalMatrix();
            if (loc.inverseTransform(x, y, _hitPoint))
            {
                x = _hitPoint.x;
                y = _hitPoint.y;
            }

            if (Clipping) // hitTest bounds first
            {
                if (_InteractiveZone != null)
                {
                    var naturalWidth = this.GetNaturalWidth();
                    var xmax = _InteractiveZone.width == -1 ? naturalWidth + Math.Abs(_InteractiveZone.x) : (_InteractiveZone.width + _InteractiveZone.x);
                    var naturalHeight = this.GetNaturalHeight();
                    var ymax = _InteractiveZone.height == -1 ? naturalHeight + Math.Abs(_InteractiveZone.y) : (_InteractiveZone.height + _InteractiveZone.y);
                    if (x < _InteractiveZone.x || x >= xmax || y < _InteractiveZone.y || y >= ymax)
                        return null;
                }
                else if (x < 0 || x >= this.GetNaturalWidth() || y < 0 || y >= this.GetNaturalHeight())
                    return null;
            }

            if (NumChildren > 0)
            { // test children, topmost first
                var child = LastChild;
                // Children are tested in the shifted space that matches the child offset this
                // sprite applies.
                float offsetX = x + GetChildOffsetX(), offsetY = y + GetChildOffsetY();
                while (child != null)
                {
                    var tested = child.HitTest(offsetX, offsetY);
                    if (tested != null)
                    {
                        // A hit child is returned when InteractiveChildren is set; otherwise an
                        // Interactive sprite claims the hit itself, and if neither holds the
                        // search goes on to lower siblings.
                        if (InteractiveChildren) // return the child that was hit
                            return tested;
                        if (Interactive) // find something in child but keep self interaction
                            return this;
                    }
                    child = child.Prev;
                }
            }

            // test local bounds if interactive
            bool ret = ContainsLocal(x, y);
            if (Interactive & ret)
                return this;
            return null;
        }
        /// <summary>
        /// Shared static point: the recursive child calls overwrite it, which is why x and y are
        /// copied out right after the inverse transform.
        /// </summary>
        private static Point2D _hitPoint = new Point2D(0, 0);

        /// <summary>
        /// Shared result point for GlobalToLocal and LocalToGlobal, so any later conversion on any
        /// sprite overwrites a returned point. ToCoordinateSystem reads p.x and p.y before the
        /// target's call reuses it.
        /// </summary>
        private static Point2D _convertedPoint = new Point2D(0, 0);
        /// <summary>
        /// The inverse transform's success flag is not checked; the shared point is returned either
        /// way.
        /// </summary>
        public Point2D GlobalToLocal(float x, float y)
        {
            GetViewMatrix().inverseTransform(x, y, _convertedPoint);
            return _convertedPoint;
        }
        public Point2D LocalToGlobal(float x, float y)
        {
            return GetViewMatrix().transform(x, y, _convertedPoint);
        }
        public Point2D ToCoordinateSystem(Sprite2D target, float x, float y)
        {
            Point2D p = LocalToGlobal(x, y);
            if (target != null)
            {
                p = target.GlobalToLocal(p.x, p.y);
            }
            return p;
        }
        int _localPtVersion = -1;
        Point2D _localPtCache;
        /// <summary>
        /// Converts the stage pointer into local space on every read and copies it into a
        /// per-sprite point, so the result is not the shared conversion buffer.
        /// </summary>
        public Point2D LocalPointerPos
        {
            get
            {
                if (_localPtCache == null)
                {
                    _localPtCache = new Point2D(0, 0);
                }
                var local = this.GlobalToLocal(Stage2D.I.pointerX, Stage2D.I.pointerY);
                _localPtCache.x = local.x;
                _localPtCache.y = local.y;
                _localPtVersion = _frameVersion;
                return _localPtCache;
            }
        }
        /// <summary>
        /// Each read runs a full conversion, so reading PointerX and PointerY converts twice.
        /// </summary>
        public float PointerX
        {
            get
            {
                return LocalPointerPos.x;
            }
        }

        public float PointerY
        {
            get
            {
                return LocalPointerPos.y;
            }
        }

        /// <summary>
        /// Returns width and height of the union of the children's Left/Top/Right/Bottom edges in
        /// this sprite's space. With no children, both come out as -999999 - 999999 = -1999998.
        /// </summary>
        public Point2D CalculateBounds()
        {
            var sx = 999999f;
            var sy = 999999f;
            var mx = -999999f;
            var my = -999999f;
            var c = FirstChild;
            while (c != null)
            {
                if (c.Left < sx) sx = c.Left;
                if (c.Top < sy) sy = c.Top;
                if (c.Right > mx) mx = c.Right;
                if (c.Bottom > my) my = c.Bottom;
                c = c.Next;
            }
            return new Point2D(mx - sx, my - sy);
        }

        /// <summary>
        /// Draws in list order, so higher depths are drawn later. Children without RENDERABLE or
        /// with world alpha of 0 or less are skipped.
        /// </summary>
        public virtual void DrawChildren()
        {
            if (FirstChild != null)
            {
                var c = FirstChild;
                while (c != null)
                {
                    if ((c._flags & Sprite2D.RENDERABLE) != 0 && c._worldAlpha > 0)
                        Stage2D.I.RenderSprite(c, true);
                    c = c.Next;
                }

            }
        }

		/// <summary>
		/// Runs once per sprite thanks to the IN_STAGE check. Children enter first, so their Init
		/// runs before the parent's. Direct children of the stage have their content invalidated at
		/// once, and Init and OnInit run last.
		/// </summary>
		internal virtual void SetInStage()
		{
			if ((_flags & IN_STAGE) != 0)
				return;
			_flags |= IN_STAGE;
			MarkContentInvalid();
			var c = FirstChild;
			while (c != null)
			{
				c.SetInStage();
				c = c.Next;
			}
			if (Parent == Stage2D.I)
				InvalidateContent();
			Init();
			if (OnInit != null)
				OnInit(this);
		}

		/// <summary>
		/// OnAdded is fired by AddChild, OnRemoved by the removal methods with the old parent,
		/// OnShow by UpdateBehaviours and OnInit by SetInStage.
		/// </summary>
		public Action OnAdded;
		public Action<Sprite2D> OnRemoved;
        public Action<Sprite2D> OnPointerDown;
        public Action<Sprite2D> OnPointerUp;
		public Action<Sprite2D> OnShow;
		public Action<Sprite2D> OnClick;
        public Action<Sprite2D> OnInit;
        /// <summary>
        /// The base version only recurses into the children, collecting into the shared set.
        /// </summary>
        public virtual void MarkTextures(HashSet<Texture2D> set)
        {
            var child = FirstChild;
            while (child != null)
            {
                child.MarkTextures(set);
                child = child.Next;
            }
        }
        /// <summary>
        /// Product of the alphas down the parent chain, kept by _UpdateWorldAlpha; DrawChildren
        /// skips children whose value is 0 or less.
        /// </summary>
        public float _worldAlpha = 1;
    }
}

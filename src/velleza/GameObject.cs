/*
 * Holds a node's 3D position, rotation and scale in a parent chain and turns them into local and
 * world matrices only when they are read. Each transform setter stores a changed value and raises
 * TRANSFORM_DIRTY. getLocalMatrix recomposes on demand and bumps a version counter. getWorldMatrix
 * recurses up through the parents and multiplies parent world by local only when either version
 * has moved. One integer bitmask carries the transform, bounds and disposed flags.
 */
using velleza.geom;

namespace velleza
{
    public class GameObject
    {
        private float _x;
        private float _y;
        private float _z;
        private float _rotationX;
        private float _rotationY;
        private float _rotationZ;
        private float _scaleX;
        private float _scaleY;
        private float _scaleZ;
        internal GameObject _parent;
        internal GameObject _next;
        /// <summary>
        /// Each transform setter below ignores equal values, so assigning the same number does not
        /// force a recompose; a real change sets TRANSFORM_DIRTY for getLocalMatrix.
        /// </summary>
        public float x { 
            get {
                return _x;
            } 
            set {
                if (value != _x) {
                    _x = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float y { 
            get {
                return _y;
            } 
            set {
                if (value != _y) {
                    _y = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float z { 
            get {
                return _z;
            } 
            set {
                if (value != _z) {
                    _z = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float rotationX { 
            get {
                return _rotationX;
            } 
            set {
                if (value != _rotationX) {
                    _rotationX = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float rotationY { 
            get {
                return _rotationY;
            } 
            set {
                if (value != _rotationY) {
                    _rotationY = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float rotationZ { 
            get {
                return _rotationZ;
            } 
            set {
                if (value != _rotationZ) {
                    _rotationZ = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float scaleX { 
            get {
                return _scaleX;
            } 
            set {
                if (value != _scaleX) {
                    _scaleX = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float scaleY { 
            get {
                return _scaleY;
            } 
            set {
                if (value != _scaleY) {
                    _scaleY = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }
        public float scaleZ { 
            get {
                return _scaleZ;
            } 
            set {
                if (value != _scaleZ) {
                    _scaleZ = value;
                    _flags |= TRANSFORM_DIRTY;
                }
            }
        }

        private int _visibility = 1;
        private int _lifecycle;
        private int _flags;

        /// <summary>
        /// _localMatrixVersion grows each time this node's matrix changes; the other two counters
        /// record which parent version and which local version _worldMatrix was last built from.
        /// </summary>
        private int _localMatrixVersion;
        private int _parentMatrixVersion;
        private int _worldLocalVersion;
        internal Matrix3D _localMatrix = new Matrix3D();
        internal Matrix3D _worldMatrix = new Matrix3D();

        public const int TRANSFORM_DIRTY = 1;
        public const int BOUNDS_DIRTY = 2;
        public const int DISPOSED = 4;

        /// <summary>
        /// Assigning 0 to fields that already hold 0 sets no flag, but scale going from 0 to 1
        /// does, so every new object starts with TRANSFORM_DIRTY and composes on its first matrix
        /// read.
        /// </summary>
        public GameObject() {
            x = y = z = rotationX = rotationY = rotationZ = 0f;
            scaleX = scaleY = scaleZ = 1f;
        }

        public bool hasFlag(int flag) {
            return (_flags & flag) != 0;
        }

        /// <summary>
        /// Removes every bit given in flag, e.g. clearing TRANSFORM_DIRTY from flags 3 leaves 2
        /// (BOUNDS_DIRTY).
        /// </summary>
        public void clearFlag(int flag) {
            _flags &= ~flag;
        }

        public void setFlag(int flag) {
            _flags |= flag;
        }

        internal Mesh3D _mesh;
        public Mesh3D mesh {
            get {
                return _mesh;
            }
            set {
                _mesh = value;
                markTransformDirty();
            }
        }

        internal Container3D _container;

        /// <summary>
        /// Composes from the nine transform fields only when dirty, then clears the flag and bumps
        /// the version so world matrices built from the old local matrix know they are stale.
        /// </summary>
        public Matrix3D getLocalMatrix() {
            if (hasFlag(TRANSFORM_DIRTY)) {
                _localMatrix.compose(_x, _y, _z, _rotationX, _rotationY, _rotationZ, _scaleX, _scaleY, _scaleZ);
                clearFlag(TRANSFORM_DIRTY);
                _localMatrixVersion++;
            }
            return _localMatrix;
        }

        public Matrix3D getWorldMatrix() {
            //update local matrix if transform changed
            Matrix3D local = getLocalMatrix();
            if (_parent != null) {
                //update parent world matrix of parent needed
                Matrix3D parent = _parent.getWorldMatrix();
                //multiply parent's world matrix with local if the parent or the local matrix changed
                if (_parentMatrixVersion != _parent._localMatrixVersion || _worldLocalVersion != _localMatrixVersion) {
                    Matrix3D.multiply(parent, local, _worldMatrix);
                    // Bumping this node's own local version after a rebuild makes children see a
                    // changed parent version on their next call and rebuild too;
                    // _worldLocalVersion is taken after the bump so this node does not rebuild
                    // again. On a first call: compose makes the local version 1, 0 != 1 triggers
                    // the multiply, and the local version becomes 2.
                    _localMatrixVersion++;
                    _parentMatrixVersion = _parent._localMatrixVersion;
                    _worldLocalVersion = _localMatrixVersion;
                }
                return _worldMatrix;
            }
            // A root node has nothing above it, so its local matrix serves as its world matrix.
            return _localMatrix;
        }

        public void markTransformDirty() {
            setFlag(TRANSFORM_DIRTY);
        }

        public GameObject parent {
            get {
                return _parent;
            }
            // Reparenting sets TRANSFORM_DIRTY, so the next read recomposes and bumps the local
            // version, which forces the world matrix to be rebuilt against the new parent.
            set {
                if (value != _parent) {
                    _parent = value;
                    markTransformDirty();
                }
            }
        }

        /// <summary>
        /// Only raises the DISPOSED bit; matrices, mesh and parent links are left as they are.
        /// </summary>
        public void dispose() {
            setFlag(DISPOSED);
        }

        public virtual void update() {
        }
    }
}

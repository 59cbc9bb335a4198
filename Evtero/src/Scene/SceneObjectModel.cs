using System;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Geometry and colour of one scene object. Position, scale, angle and skew are relative to the
    /// parent model; the world values are derived from the parent chain and recomputed when this
    /// model or any model above it changes.
    /// </summary>
    public class SceneObjectModel
    {
        private Vector2D _position;
        private Size _size;
        private Vector2D _scale = Vector2D.One;
        private Vector2D _origin;
        private Vector2D _skew;
        private float _angle;
        private Color _color = Color.White;
        private HAlignment _hPositionAlignment = HAlignment.Left;
        private VAlignment _vPositionAlignment = VAlignment.Top;

        private SceneObjectModel _parent;

        // World transform as a 2x3 affine matrix, row-vector convention: (x, y) -> (x*M11 + y*M21 + M31, x*M12 + y*M22 + M32).
        private float _m11 = 1, _m12, _m21, _m22 = 1, _m31, _m32;
        private Vector2D _worldScale = Vector2D.One;
        private float _worldAngle;

        private bool _dirty = true;
        private int _version;
        private int _parentVersionSeen = -1;

        public SceneObjectModel Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                    _dirty = true;
                }
            }
        }

        public Vector2D Position
        {
            get { return _position; }
            set { _position = value; _dirty = true; }
        }

        public Size Size
        {
            get { return _size; }
            set { _size = value; _dirty = true; }
        }

        public Vector2D Scale
        {
            get { return _scale; }
            set { _scale = value; _dirty = true; }
        }

        public Vector2D Origin
        {
            get { return _origin; }
            set { _origin = value; _dirty = true; }
        }

        public Vector2D Skew
        {
            get { return _skew; }
            set { _skew = value; _dirty = true; }
        }

        /// <summary>
        /// Rotation in degrees.
        /// </summary>
        public float Angle
        {
            get { return _angle; }
            set { _angle = value; _dirty = true; }
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// Where Position is measured from inside the parent's size: Left at its left edge,
        /// Center/Middle at its centre, Right at its right edge.
        /// </summary>
        public HAlignment HPositionAlignment
        {
            get { return _hPositionAlignment; }
            set { _hPositionAlignment = value; _dirty = true; }
        }

        public VAlignment VPositionAlignment
        {
            get { return _vPositionAlignment; }
            set { _vPositionAlignment = value; _dirty = true; }
        }

        public Vector2D WorldPosition
        {
            get
            {
                EnsureWorld();
                return new Vector2D(_m31, _m32);
            }
        }

        public Vector2D WorldScale
        {
            get
            {
                EnsureWorld();
                return _worldScale;
            }
        }

        public float WorldAngle
        {
            get
            {
                EnsureWorld();
                return _worldAngle;
            }
        }

        /// <summary>
        /// The rotation, skew and scale of the world transform (without translation).
        /// </summary>
        public Matrix2D Transform
        {
            get
            {
                EnsureWorld();
                return new Matrix2D(_m11, _m21, _m12, _m22);
            }
        }

        /// <summary>
        /// The colour with the alpha of every model above multiplied in.
        /// </summary>
        public Color WorldColor
        {
            get
            {
                Color color = _color;
                for (SceneObjectModel p = _parent; p != null; p = p._parent)
                {
                    color.A = (byte)(color.A * p._color.A / 255);
                }
                return color;
            }
        }

        public void CalculateWorldParams()
        {
            CalculateWorldParams(_parent);
        }

        /// <summary>
        /// Recomputes the world values against the given model (the parent, or another model to
        /// place this one relative to).
        /// </summary>
        public void CalculateWorldParams(SceneObjectModel parent)
        {
            if (parent != null)
            {
                parent.EnsureWorld();
            }

            float rad = _angle * (float)System.Math.PI / 180f;
            float cos = (float)System.Math.Cos(rad);
            float sin = (float)System.Math.Sin(rad);
            float tanX = (float)System.Math.Tan(_skew.X * System.Math.PI / 180);
            float tanY = (float)System.Math.Tan(_skew.Y * System.Math.PI / 180);

            // scale, then skew, then rotate
            float a11 = _scale.X, a12 = _scale.X * tanY;
            float a21 = _scale.Y * tanX, a22 = _scale.Y;
            float l11 = a11 * cos - a12 * sin, l12 = a11 * sin + a12 * cos;
            float l21 = a21 * cos - a22 * sin, l22 = a21 * sin + a22 * cos;

            // The origin lands on the (aligned) position.
            Vector2D anchor = _position + AlignmentOffset(parent);
            float l31 = anchor.X - (_origin.X * l11 + _origin.Y * l21);
            float l32 = anchor.Y - (_origin.X * l12 + _origin.Y * l22);

            if (parent == null)
            {
                _m11 = l11; _m12 = l12; _m21 = l21; _m22 = l22; _m31 = l31; _m32 = l32;
                _worldScale = _scale;
                _worldAngle = _angle;
            }
            else
            {
                _m11 = l11 * parent._m11 + l12 * parent._m21;
                _m12 = l11 * parent._m12 + l12 * parent._m22;
                _m21 = l21 * parent._m11 + l22 * parent._m21;
                _m22 = l21 * parent._m12 + l22 * parent._m22;
                _m31 = l31 * parent._m11 + l32 * parent._m21 + parent._m31;
                _m32 = l31 * parent._m12 + l32 * parent._m22 + parent._m32;
                _worldScale = new Vector2D(_scale.X * parent._worldScale.X, _scale.Y * parent._worldScale.Y);
                _worldAngle = _angle + parent._worldAngle;
            }

            _dirty = false;
            _parentVersionSeen = parent != null ? parent._version : -1;
            _version++;
        }

        /// <summary>
        /// Maps a point in this model's own space (where children are placed) to world space.
        /// </summary>
        public Vector2D TransformLocalToWorld(Vector2D local)
        {
            EnsureWorld();
            return new Vector2D(local.X * _m11 + local.Y * _m21 + _m31, local.X * _m12 + local.Y * _m22 + _m32);
        }

        /// <summary>
        /// Maps a world point into this model's own space; a degenerate (zero-scaled) model maps
        /// everything to its origin.
        /// </summary>
        public Vector2D TransformWorldToLocal(Vector2D world)
        {
            EnsureWorld();
            float det = _m11 * _m22 - _m12 * _m21;
            if (det == 0)
            {
                return Vector2D.Zero;
            }
            float x = world.X - _m31;
            float y = world.Y - _m32;
            return new Vector2D((x * _m22 - y * _m21) / det, (y * _m11 - x * _m12) / det);
        }

        internal void EnsureWorld()
        {
            if (_parent != null)
            {
                _parent.EnsureWorld();
            }
            if (_dirty || _parentVersionSeen != (_parent != null ? _parent._version : -1))
            {
                CalculateWorldParams(_parent);
            }
        }

        private Vector2D AlignmentOffset(SceneObjectModel parent)
        {
            if (parent == null)
            {
                return Vector2D.Zero;
            }
            float x = 0, y = 0;
            switch (_hPositionAlignment)
            {
                case HAlignment.Center:
                case HAlignment.Middle:
                    x = parent._size.Width * 0.5f;
                    break;
                case HAlignment.Right:
                    x = parent._size.Width;
                    break;
            }
            switch (_vPositionAlignment)
            {
                case VAlignment.Center:
                case VAlignment.Middle:
                    y = parent._size.Height * 0.5f;
                    break;
                case VAlignment.Bottom:
                    y = parent._size.Height;
                    break;
            }
            return new Vector2D(x, y);
        }
    }
}

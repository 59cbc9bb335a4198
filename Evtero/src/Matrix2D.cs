namespace Evtero
{
    /// <summary>
    /// 2x2 linear transform (rotation and scale); positions are passed apart from it.
    /// </summary>
    public struct Matrix2D
    {
        public float M11;
        public float M12;
        public float M21;
        public float M22;

        public static readonly Matrix2D Identity = new Matrix2D(1, 0, 0, 1);

        public Matrix2D(float m11, float m12, float m21, float m22)
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
        }

        /// <summary>
        /// Angle in radians.
        /// </summary>
        public static Matrix2D CreateRotation(float angle)
        {
            float cos = (float)System.Math.Cos(angle);
            float sin = (float)System.Math.Sin(angle);
            return new Matrix2D(cos, -sin, sin, cos);
        }

        /// <summary>
        /// Scales in place, so the scale applies before the transform already held.
        /// </summary>
        public static void Scale(ref Matrix2D matrix, float scaleX, float scaleY)
        {
            matrix.M11 *= scaleX;
            matrix.M21 *= scaleX;
            matrix.M12 *= scaleY;
            matrix.M22 *= scaleY;
        }

        public static void Multiply(ref Matrix2D matrix, ref Vector2D vector, out Vector2D result)
        {
            float x = matrix.M11 * vector.X + matrix.M12 * vector.Y;
            float y = matrix.M21 * vector.X + matrix.M22 * vector.Y;
            result = new Vector2D(x, y);
        }
    }
}

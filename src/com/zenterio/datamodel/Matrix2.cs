using System;

namespace com.zenterio.datamodel
{
    /// <summary>
    /// 2D affine transform: x' = m00 x + m01 y + m02, y' = m10 x + m11 y + m12
    /// </summary>
    [Serializable]
    public class Matrix2
    {
        public double m00 = 1, m01, m02;
        public double m10, m11 = 1, m12;

        public Vector2d transformPoint(Vector2d p)
        {
            return new Vector2d(m00 * p.x + m01 * p.y + m02, m10 * p.x + m11 * p.y + m12);
        }

        public Matrix2 inverse()
        {
            var det = m00 * m11 - m01 * m10;
            return new Matrix2
            {
                m00 = m11 / det, m01 = -m01 / det, m02 = (m01 * m12 - m11 * m02) / det,
                m10 = -m10 / det, m11 = m00 / det, m12 = (m10 * m02 - m00 * m12) / det
            };
        }
    }
}

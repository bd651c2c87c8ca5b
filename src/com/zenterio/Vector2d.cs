/*
 * A serializable 2D point with x and y, as used by the Matrix2 transforms and for waypoint
 * positions.
 */
using System;

namespace com.zenterio
{
    [Serializable]
    public class Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

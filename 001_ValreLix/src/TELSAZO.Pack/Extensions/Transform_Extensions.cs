using System;

namespace TELSAZO.Pack.Extensions
{
    internal static class Transform_Extensions
    {
        /// <summary>
        /// Returns the transform without its scaling: each axis of the linear part is brought back
        /// to unit length, so position and rotation are kept.
        /// </summary>
        public static Transform StripScaling(this Transform xform)
        {
            Transform result = xform;
            for (int column = 0; column < 3; column++)
            {
                double length = Math.Sqrt(xform[0, column] * xform[0, column] + xform[1, column] * xform[1, column] + xform[2, column] * xform[2, column]);
                if (length == 0.0)
                    continue;

                for (int row = 0; row < 3; row++)
                    result[row, column] = xform[row, column] / length;
            }
            return result;
        }
    }
}

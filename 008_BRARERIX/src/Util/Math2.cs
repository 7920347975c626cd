using System;

namespace Util
{
    /// <summary>
    /// Trigonometry on whole degrees.
    /// </summary>
    public static class Math2
    {
        /// <summary>
        /// Sine of an angle in degrees.
        /// </summary>
        public static float Sin(int degrees)
        {
            return (float)Math.Sin(degrees * Math.PI / 180.0);
        }

        /// <summary>
        /// Cosine of an angle in degrees.
        /// </summary>
        public static float Cos(int degrees)
        {
            return (float)Math.Cos(degrees * Math.PI / 180.0);
        }
    }
}

namespace BRARERIX.Image
{
    public static partial class Algorithm
    {
        /// <summary>
        /// Other names of the optimization levels: Safe is the plain native code, AdvancedSSE the
        /// vector code.
        /// </summary>
        public static class OptimizationType
        {
            /// <summary>Plain native code.</summary>
            public const OptimizationLevel Safe = OptimizationLevel.C;
            /// <summary>Vector native code.</summary>
            public const OptimizationLevel AdvancedSSE = OptimizationLevel.SSE2;
        }

        /// <summary>
        /// Other name of the vector optimization level.
        /// </summary>
        public static class OptimizationModes
        {
            /// <summary>Vector native code.</summary>
            public const OptimizationLevel SSE = OptimizationLevel.SSE2;
        }
    }
}

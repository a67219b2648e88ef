/*
 * Integer constants for zoom direction codes: out 0, in 1, none 2.
 */
namespace ALVEZO.Ellevia.PLC.Enums
{
    public static class ZoomDirection
    {
        public const int zmdOut = 0;  // zoom out
        public const int zmdIn = 1;   // zoom in
        /// <summary>
        /// No zoom movement.
        /// </summary>
        public const int zmdNone = 2;
    }
}

namespace ALVEZO.Ellevia.PLC.Enums
{
    /// <summary>
    /// Const values are copied into calling code at compile time, so renumbering them needs those
    /// callers rebuilt.
    /// </summary>
    public static class VideoSignalNorm
    {
        public const int vsnEIA = 0;   // standard NTSC
        public const int vsnCCIR = 1;  // standard PAL
    }
}

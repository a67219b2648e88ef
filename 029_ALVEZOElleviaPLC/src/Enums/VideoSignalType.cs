namespace ALVEZO.Ellevia.PLC.Enums
{
    /// <summary>
    /// The value is 1 only when a chroma burst is present, meaning the signal carries colour.
    /// </summary>
    public static class VideoSignalType
    {
        public const int vstBAS = 0;   // chroma burst signal exists not
        public const int vstFBAS = 1;  // chroma burst signal exists
    }
}

namespace ALVEZO.Ellevia.PLC.Enums
{
    /// <summary>
    /// These are plain int constants rather than an enum, so any int is accepted where a kind is
    /// expected; only the values 0 to 8 are defined.
    /// </summary>
    public static class VideoSensorKind
    {
        public const int vskAD = 0;             // kind Alarm Detection
        public const int vskVMD = 1;            // kind Video Movement Detection
        public const int vskSV = 2;             // kind SV Alarm
        public const int vskIPAD = 3;           // kind IP device alarm detection
        public const int vskDUAL = 4;           // kind DUAL 
        public const int vskNPR = 5;            // kind NPR 
        public const int vskTamperingExt = 6;   // kind extended Tampering
        public const int vskGTectVMX = 7;       // kind Object Detection
        public const int vskFR = 8;             // kind Face Detection
    }
}

/*
 * Holds a numeric code and a string name for each of twenty action classes, in two nested classes
 * with matching member identifiers; a caller pairs a code with its name by using the same
 * identifier in both.
 */
namespace ALVEZO.Ellevia.PLC
{
    public static class ActionClass
    {
        
        /// <summary>
        /// Shares the value 0 with Code.System, so a zero alone cannot tell an unavailable action
        /// class from System.
        /// </summary>
        public const int ak_Unavailable = 0;
        

        public static class Code
        {
            
            /// <summary>
            /// Codes run from 0 to 19 with no gaps or duplicates, so a code can be range-checked.
            /// </summary>
            public const int
                System = 0,
                Video = 1,
                Audio = 2,
                CameraControl = 3,
                DigitalContacts = 4,
                Device = 5,
                ATM = 6,
                Backup = 7,
                CashManagement = 8,
                Viewer = 9,
                ViewerNotification = 10,
                POS = 11,
                RemoteExport = 12,
                SkiData = 13,
                LPS = 14,
                Logistic = 15,
                Lenel = 16,
                Imex = 17,
                PP = 18,
                VCA = 19;
            
        }

        public static class Name
        {
            
            /// <summary>
            /// Each string equals its identifier and is listed alphabetically, so positions do not
            /// line up with Code values.
            /// </summary>
            public const string
                ATM = "ATM",
                Audio = "Audio",
                Backup = "Backup",
                CameraControl = "CameraControl",
                CashManagement = "CashManagement",
                Device = "Device",
                DigitalContacts = "DigitalContacts",
                Imex = "Imex",
                LPS = "LPS",
                Lenel = "Lenel",
                Logistic = "Logistic",
                POS = "POS",
                PP = "PP",
                RemoteExport = "RemoteExport",
                SkiData = "SkiData",
                System = "System",
                VCA = "VCA",
                Video = "Video",
                Viewer = "Viewer",
                ViewerNotification = "ViewerNotification";
            
        }
        
    }
}

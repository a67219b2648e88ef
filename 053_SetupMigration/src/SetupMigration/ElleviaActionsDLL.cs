/*
 * Declares one native import that converts action text from the Gsc form to the Ellevia form,
 * passing both strings as BSTRs and returning success as a one-byte bool.
 */
using System.Runtime.InteropServices;

namespace SetupMigration
{
    public class ElleviaActionsDLL
    {
        [return: MarshalAs(UnmanagedType.U1)]
        [DllImport("ElleviaActions.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GCore_Action_ConvertGscActionTextToElleviaActionText([MarshalAs(UnmanagedType.BStr)] string gscActionPlain
                                                                                   , [MarshalAs(UnmanagedType.BStr)] out string elleviaActionPlain);
    }
}

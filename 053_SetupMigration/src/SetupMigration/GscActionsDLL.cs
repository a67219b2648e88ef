/*
 * Declares the native Gsc action calls that the translator chains together. They parse text into a
 * match action handle, derive a plain action from it, and write that action back out as text.
 * Handles come back as IntPtr and success as bool.
 */
using System;
using System.Runtime.InteropServices;

namespace SetupMigration
{
    public class GscActionsDLL
    {
        /// <summary>
        /// Takes a UTF-16 string and its length; the translator passes 2 for expectedClass and
        /// IntPtr.Zero for readChars.
        /// </summary>
        [DllImport("GscActions.dll", EntryPoint = "GscAct_CreateFromTextBufferW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GscAct_CreateFromTextBufferW([MarshalAs(UnmanagedType.LPWStr)] string buffer,
                                                                   uint bufferSize,
                                                                   Int32 expectedClass,
                                                                   bool useUTF8Encoding,
                                                                   IntPtr readChars);

        /// <summary>
        /// Derives a plain action handle from a match action; the translator passes IntPtr.Zero as
        /// aTemplate.
        /// </summary>
        [DllImport("GscActions.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GscMatchAct_CreateActionFromTemplate(IntPtr aMatchAction, IntPtr aTemplate, [Out] out IntPtr result);

        [DllImport("GscActions.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GscAct_CreateMatchActionFromTemplate(IntPtr anAction, [Out] out IntPtr result);

        /// <summary>
        /// Writes the action into a caller-owned buffer of bufferSize and reports the written count
        /// in charsWritten; with useUTF8Encoding set, the translator decodes the buffer as UTF-8.
        /// </summary>
        [DllImport("GscActions.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GscAct_StoreToTextBufferA([In]IntPtr aMessage, 
                                                                        IntPtr buffer,
                                                                        uint bufferSize, 
                                                                        Boolean outputAsPlainText,
                                                                        Boolean useUTF8Encoding,
                                                                        out uint charsWritten);
    }
}

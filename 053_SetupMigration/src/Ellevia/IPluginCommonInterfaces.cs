/*
 * Declares COM interfaces with IUnknown-only vtables for unmanaged plugin hosts: an all-settings
 * object returns one settings object for the whole device or for a single channel, and each
 * settings object is then read by name. A separate interface passes a text buffer through a device
 * I/O control call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellevia
{
    [ComVisible(true)]
    [Guid("D162CC55-1ABC-47d1-12EB-AFF19B4812F9"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginAllSettings
    {
        /// <summary>
        /// The status comes back as the Int32 HRESULT instead of an exception, so callers should
        /// check it before using the settings object.
        /// </summary>
        [PreserveSig]
        Int32 GetDeviceSettings([Out]
                                out IPluginSettings settings);

        /// <summary>
        /// Channel numbers are unsigned 32-bit, so a negative channel cannot be passed.
        /// </summary>
        [PreserveSig]
        Int32 GetChannelSettings([In]
                                 UInt32 localDeviceChannel,
                                 [Out]
                                 out IPluginSettings settings);
    }

    [ComVisible(true)]
    [Guid("B39C37DC-57F4-4F06-BBCF-26CB03A67CF8"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginDeviceFormIOControl
    {
        [PreserveSig]
        void SendDeviceIOControl([In]
                                 [Out]
                                 StringBuilder Buffer,
                                 [In]
                                 UInt32 BufferSize, 
                                 [Out]
                                 [MarshalAs(UnmanagedType.BStr)]
                                 out String Result);
    }

    [ComVisible(true)]
    [Guid("6E0D1C4A-3B52-4F8E-9C2D-7A1B0E5F4C21"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginSettings
    {
        /// <summary>
        /// PreserveSig returns the raw HRESULT; value comes back as a BSTR.
        /// </summary>
        [PreserveSig]
        Int32 ReadString([In]
                         [MarshalAs(UnmanagedType.BStr)]
                         String name,
                         [Out]
                         [MarshalAs(UnmanagedType.BStr)]
                         out String value);
    }
}

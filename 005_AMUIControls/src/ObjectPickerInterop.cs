/*
 * Declares managed shapes of the Active Directory object picker's COM interfaces and structures,
 * laid out to match the native ones field for field. A caller fills DSOP_INIT_INFO, points it at
 * an unmanaged array of DSOP_SCOPE_INIT_INFO, passes it to IDsObjectPicker.Initialize and then
 * calls InvokeDialog. The IDataObject that comes back is read with GetData, asking for a FORMATETC
 * in HGLOBAL form. The STGMEDIUM's hGlobal then holds the chosen objects as DS_SELECTION records.
 */
using System;
using System.Runtime.InteropServices;

namespace AM.UI.Controls
{
    /// <summary>What the object picker lets the user choose.</summary>
    public enum ObjectScope
    {
        Computers,
        Users
    }

    // The Active Directory object picker (objsel.h in the Windows SDK) and the COM data transfer
    // types it hands the selection back in.

    [ComImport, Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7")]
    internal class DSObjectPicker
    {
    }

    /// <summary>
    /// A COM interface declares its vtable slots in order, so a method inserted ahead of these
    /// would shift every later slot. Initialize must be called before InvokeDialog.
    /// </summary>
    [ComImport, Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDsObjectPicker
    {
        void Initialize(ref DSOP_INIT_INFO pInitInfo);
        void InvokeDialog(IntPtr hwndParent, out IDataObject lpDataObject);
    }

    /// <summary>
    /// GetData is the first method of the native IDataObject, so declaring it alone keeps it in the
    /// right slot.
    /// </summary>
    [ComImport, Guid("0000010e-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDataObject
    {
        void GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM b);
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DSOP_UPLEVEL_FILTER_FLAGS
    {
        public uint flBothModes;
        public uint flMixedModeOnly;
        public uint flNativeModeOnly;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DSOP_FILTER_FLAGS
    {
        public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
        public uint flDownlevel;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DSOP_SCOPE_INIT_INFO
    {
        /// <summary>
        /// cbSize, here and in DSOP_INIT_INFO, must hold the marshalled size of its own struct.
        /// </summary>
        public uint cbSize;
        public uint flType;
        public uint flScope;
        public DSOP_FILTER_FLAGS FilterFlags;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzDcName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzADsPath;
        public uint hr;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DSOP_INIT_INFO
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzTargetComputer;
        public uint cDsScopeInfos;
        /// <summary>
        /// Points to cDsScopeInfos scope structures in unmanaged memory, which the caller allocates
        /// and frees.
        /// </summary>
        public IntPtr aDsScopeInfos;
        public uint flOptions;
        public uint cAttributesToFetch;
        public IntPtr apwzAttributeNames;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DS_SELECTION
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzADsPath;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzClass;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzUPN;
        public IntPtr pvarFetchedAttributes;
        public uint flScopeType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FORMATETC
    {
        public int cfFormat;
        public IntPtr ptd;
        public uint dwAspect;
        public int lindex;
        public uint tymed;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STGMEDIUM
    {
        public uint tymed;
        public IntPtr hGlobal;
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnkForRelease;
    }

    internal enum tagTYMED
    {
        TYMED_HGLOBAL = 1
    }

    internal enum tagDVASPECT
    {
        DVASPECT_CONTENT = 1
    }
}

/*
 * Declares the managed side of COM structured storage: the IStream and IStorage interfaces, and
 * the structs and enums passed through their calls. IStorage calls hand back child IStorage and
 * IStream objects through out parameters, and IStream moves the bytes. The structs are plain data
 * whose field layout must match the native ones.
 */
namespace Jallavik.ASM.OleStorage
{
    using System;
    using System.Resources;
    using System.Runtime.InteropServices;
    /// <summary>
    /// ulKind decides how Name_Or_ID is read: with PRSPEC_LPWSTR it points to a wide-string name,
    /// and with PRSPEC_PROPID the pointer-sized field carries a numeric property ID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct PROPSPEC
    {
        public PRPSPEC ulKind;
        public IntPtr Name_Or_ID;
    }
    /// <summary>
    /// For an IUnknown-only ComImport interface, member order fixes the vtable slots, so reordering
    /// or inserting members breaks every call after that point. Without PreserveSig, a failing
    /// HRESULT becomes an exception, and the last out value becomes the declared return.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000000c-0000-0000-C000-000000000046")]
    internal interface IStream
    {
        /// <summary>
        /// Read fills the caller's buffer with up to cb bytes and returns how many it read.
        /// </summary>
        int Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, [In] int cb);
        /// <summary>
        /// pv is a raw pointer, so the caller must supply pinned or unmanaged memory holding at
        /// least cb bytes.
        /// </summary>
        int Write([In] IntPtr pv, [In] int cb);
        /// <summary>
        /// Returns the new absolute position; dwOrigin 0, 1 and 2 count from the start, the current
        /// position and the end.
        /// </summary>
        long Seek([In] long dlibMove, [In] int dwOrigin);
        void SetSize([In] long libNewSize);
        void CopyTo([In, MarshalAs(UnmanagedType.Interface)] IStream pstm, [In] long cb, out long pcbRead, out long pcbWritten);
        void Commit([In] int grfCommitFlags);
        void Revert();
        void LockRegion([In] long libOffset, [In] long cb, [In] int dwLockType);
        void UnlockRegion([In] long libOffset, [In] long cb, [In] int dwLockType);
        void Stat(out StatStg pstatstg, [In] StatStg.Flags grfStatFlag);
        [return: MarshalAs(UnmanagedType.Interface)]
        IStream Clone();
    }
    /// <summary>
    /// Every member is PreserveSig, so failures do not throw: the HRESULT comes back as uint (0 is
    /// success), and callers must check it before trusting an out interface.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000000b-0000-0000-c000-000000000046")]
    internal interface IStorage
    {
        [PreserveSig]
        uint CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, Storage.Modes grfMode, int reserved1, int reserved2, out IStream ppstm);
        [PreserveSig]
        uint OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, Storage.Modes grfMode, int reserved2, out IStream ppstm);
        [PreserveSig]
        uint CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, Storage.Modes grfMode, int reserved1, int reserved2, out IStorage ppstg);
        [PreserveSig]
        uint OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, Storage.Modes grfMode, IntPtr snbExclude, int reserved, out IStorage ppstg);
        [PreserveSig]
        uint CopyTo(int ciidExclude, ref Guid rgiidExclude, IntPtr snbExclude, [In, MarshalAs(UnmanagedType.Interface)] IStorage pstgDest);
        [PreserveSig]
        uint MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In, MarshalAs(UnmanagedType.Interface)] IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, int grfFlags);
        [PreserveSig]
        uint Commit(Storage.CommitFlags grfCommitFlags);
        [PreserveSig]
        uint Revert();
        [PreserveSig]
        uint EnumElements(int reserved1, IntPtr reserved2, int reserved3, out IEnumSTATSTG ppenum);
        [PreserveSig]
        uint DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
        [PreserveSig]
        uint RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
        [PreserveSig]
        uint SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] ref long pctime, [In] ref long patime, [In] ref long pmtime);
        [PreserveSig]
        uint SetClass([In] ref Guid clsid);
        [PreserveSig]
        uint SetStateBits(int grfStateBits, int grfMask);
        [PreserveSig]
        uint Stat(out StatStg pstatstg, StatStg.Flags grfStatFlag);
    }
    /// <summary>
    /// Field order and widths follow the native STGOPTIONS; pwcsTemplateFile marshals as a wide
    /// string pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct STGOPTIONS
    {
        public short usVersion;
        public short reserved;
        public int ulSectorSize;
        public string pwcsTemplateFile;
    }
    /// <summary>
    /// Declared as uint so that PRSPEC_INVALID, 0xFFFFFFFF, fits.
    /// </summary>
    internal enum PRPSPEC : uint
    {
        PRSPEC_LPWSTR = 0,
        PRSPEC_PROPID = 1,
        PRSPEC_INVALID = 0xFFFFFFFF
    }
    /// <summary>
    /// The native side reads these numbers directly, so they are listed out of order and must not
    /// be renumbered.
    /// </summary>
    internal enum STGFMT
    {
        STGFMT_DOCFILE = 5,
        STGFMT_STORAGE = 0,
        STGFMT_FILE = 3,
        STGFMT_ANY = 4
    }
    /// <summary>
    /// MoveElementTo takes grfFlags as int, so these values must be cast when passed.
    /// </summary>
    internal enum MoveFlags
    {
        STGMOVE_COPY = 1,
        STGMOVE_MOVE = 0,
        STGMOVE_SHALLOWCOPY = 2
    }
}

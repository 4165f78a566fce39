/*
 * TWAIN definitions used by Twain.cs and Form1.cs: the codes and the memory layouts of the TWAIN
 * specification (TW_IDENTITY, TW_VERSION, TW_STATUS, TW_USERINTERFACE, TW_EVENT, TW_CAPABILITY
 * with a TW_ONEVALUE container, TW_IMAGEINFO, TW_PENDINGXFERS), packed on two bytes as in twain.h.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsFormsApplication1
{
    public enum TwainCommand
    {
        Not = -1,
        Null = 0,
        TransferReady = 1,
        CloseRequest = 2,
        CloseOk = 3,
        DeviceEvent = 4
    }

    /// <summary>
    /// Uses int because the data group is 32 bits in the TWAIN calls, while DAT and MSG codes are
    /// 16 bits.
    /// </summary>
    public enum TwDG : int
    {
        Control = 0x0001,
        Image = 0x0002
    }

    public enum TwDAT : short
    {
        Capability = 0x0001,
        Event = 0x0002,
        Identity = 0x0003,
        Parent = 0x0004,
        PendingXfers = 0x0005,
        Status = 0x0008,
        UserInterface = 0x0009,
        /// <summary>
        /// Native transfer hands the image over as a DIB in a global-memory handle, which
        /// TwainBitmapConvertor reads.
        /// </summary>
        ImageNativeXfer = 0x0104
    }

    public enum TwMSG : short
    {
        Get = 0x0001,
        GetDefault = 0x0003,
        Set = 0x0006,
        Reset = 0x0007,
        OpenDSM = 0x0301,
        CloseDSM = 0x0302,
        OpenDS = 0x0401,
        CloseDS = 0x0402,
        UserSelect = 0x0403,
        DisableDS = 0x0501,
        EnableDS = 0x0502,
        ProcessEvent = 0x0601,
        EndXfer = 0x0701
    }

    public enum TwRC : short
    {
        Success = 0x0000,
        Failure = 0x0001,
        CheckStatus = 0x0002,
        Cancel = 0x0003,
        DSEvent = 0x0004,
        NotDSEvent = 0x0005,
        XferDone = 0x0006,
        EndOfList = 0x0007,
        InfoNotSupported = 0x0008,
        DataNotAvailable = 0x0009
    }

    /// <summary>
    /// The condition codes read from TwStatus.ConditionCode when a call returns Failure or
    /// CheckStatus.
    /// </summary>
    public enum TwCC : short
    {
        Success = 0x0000,
        Bummer = 0x0001,
        LowMemory = 0x0002,
        NoDS = 0x0003,
        MaxConnections = 0x0004,
        OperationError = 0x0005,
        BadCap = 0x0006,
        BadProtocol = 0x0009,
        BadValue = 0x000a,
        SeqError = 0x000b,
        BadDest = 0x000c,
        CapUnsupported = 0x000d,
        CapBadOperation = 0x000e,
        CapSeqError = 0x000f,
        Denied = 0x0010,
        FileExists = 0x0011,
        FileNotFound = 0x0012,
        NotEmpty = 0x0013,
        PaperJam = 0x0014,
        PaperDoubleFeed = 0x0015,
        FileWriteError = 0x0016,
        CheckDeviceOnline = 0x0017
    }

    public enum TwCap : short
    {
    }

    /// <summary>
    /// Declared as a class, so it is passed to unmanaged code by reference. Pack = 2 keeps the
    /// fields at the byte offsets of the packed TWAIN layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    public class TwIdentity
    {
        /// <summary>
        /// IntPtr is pointer-sized: 4 bytes in a 32-bit process and 8 in a 64-bit one.
        /// </summary>
        public IntPtr Id;
        public TwVersion Version;
        public short ProtocolMajor;
        public short ProtocolMinor;
        public int SupportedGroups;
        /// <summary>
        /// Each ByValTStr takes 34 ANSI bytes inline, including the terminating zero, so at most 33
        /// characters survive.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string Manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string ProductFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string ProductName;
    }

    /// <summary>
    /// Embedded by value in TwIdentity: four shorts and a 34-byte string, 42 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Ansi)]
    public struct TwVersion
    {
        public short MajorNum;
        public short MinorNum;
        public short Language;
        public short Country;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 34)]
        public string Info;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwStatus
    {
        public short ConditionCode;
        public short Reserved;
    }

    /// <summary>
    /// ShowUI and ModalUI are 16-bit TWAIN booleans, where 0 is false and 1 is true.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwUserInterface
    {
        public short ShowUI;
        public short ModalUI;
        public IntPtr ParentHand;
    }

    /// <summary>
    /// EventPtr points to the window message handed to the source, and Message receives the
    /// source's reply.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TwEvent
    {
        public IntPtr EventPtr;
        public short Message;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwImageInfo
    {
        /// <summary>
        /// These hold the raw 32 bits of a TW_FIX32: the whole part in the low 16 bits and the
        /// fraction in the high 16. For example, 300 dpi with no fraction reads as 300.
        /// </summary>
        public int XResolution;
        public int YResolution;
        public int ImageWidth;
        public int ImageLength;
        public short SamplesPerPixel;
        /// <summary>
        /// A fixed array of 8 shorts, taking 16 bytes inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public short[] BitsPerSample;
        public short BitsPerPixel;
        public short Planar;
        public short PixelType;
        public short Compression;
    }

    /// <summary>
    /// With Pack = 2, EOJ sits at offset 2 right after Count, making 6 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwPendingXfers
    {
        public short Count;
        public int EOJ;
    }

    /// <summary>
    /// TW_CAPABILITY holding one value: the TW_ONEVALUE container (item type, then the value) is
    /// allocated and filled through Twain.GlobalAlloc/GlobalLock.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class TwCapability
    {
        public short Cap;
        public short ConType;
        public IntPtr Handle;

        /// <summary>
        /// Maps the type name to a TWAIN item type: Int16 gives 1, UInt16 gives 4, Bool gives 6,
        /// and any other name gives 7 (Fix32).
        /// </summary>
        public TwCapability(TwCap cap, short sval, string itemType)
        {
            short type;
            switch (itemType)
            {
                case "Int16": type = 1; break;
                case "UInt16": type = 4; break;
                case "Bool": type = 6; break;
                default: type = 7; break;   // Fix32: la parte entera, fracción 0
            }
            Cap = (short)cap;
            ConType = 5;                    // TWON_ONEVALUE
            // 0x42 is GMEM_MOVEABLE | GMEM_ZEROINIT. The 6 bytes hold a 2-byte item type followed
            // by a 4-byte value. Nothing in this constructor frees the handle.
            Handle = Twain.GlobalAlloc(0x42, 6);
            IntPtr pv = Twain.GlobalLock(Handle);
            Marshal.WriteInt16(pv, 0, type);
            // For Fix32, the value is widened without sign into the whole part, with the fraction
            // left 0; for example, 300 is written as 0x0000012C. Other types are sign-extended, so
            // -1 is written as 0xFFFFFFFF.
            Marshal.WriteInt32(pv, 2, type == 7 ? (ushort)sval : (int)sval);
            Twain.GlobalUnlock(Handle);
        }
    }
}

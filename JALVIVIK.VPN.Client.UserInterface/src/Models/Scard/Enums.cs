/*
 * Declares enumerations for smart-card handling: context scope, library error codes, reader access
 * modes and states, reader control codes, and reader channel types. Most of them give explicit
 * numbers, so the integers, not the declaration order, define their values.
 */
namespace JALVIVIK.VPN.Client.UserInterface.Models.Scard
{
    public enum SCardContextScope
    {
        User = 0,
        Terminal,
        System
    }

    public enum SCLibExceptionCode
    {
        InvalidAPDU = 0,
        CardWithdrawn,
        CardCommunicationError,
        DriverError,
        DriverException,
        DriverIncompatible
    }

    public enum SCardAccessMode
    {
        Shared = 0x00000002,
        Exclusive = 0x00000001,
        Direct = 0x00000003,
    }

    public enum SCardReaderState
    {
        Unknown = 0x0000,
        Absent = 0x0001,
        Present = 0x0002,
        Swallowed = 0x0003,
        Powered = 0x0004,
        Negotiable = 0x0005,
        Specific = 0x0006
    }

    public enum SCardControlCodes
    {
        /// <summary>
        /// Each code ORs the base 0x00310000 with a function number shifted left by 2; for Power, 1
        /// &lt;&lt; 2 = 4 gives 0x00310004, and for State, 14 &lt;&lt; 2 = 0x38 gives 0x00310038.
        /// </summary>
        Power = (int)((0x00310000) | (1 << 2)),
        GetAttribute = (int)((0x00310000) | (2 << 2)),
        SetAttribute = (int)((0x00310000) | (3 << 2)),
        Transmit = (int)((0x00310000) | (5 << 2)),
        Eject = (int)((0x00310000) | (6 << 2)),
        Confiscate = (int)((0x00310000) | (4 << 2)),
        Swallow = (int)((0x00310000) | (7 << 2)),
        Read = (int)((0x00310000) | (8 << 2)),
        Write = (int)((0x00310000) | (9 << 2)),
        Present = (int)((0x00310000) | (10 << 2)),
        Absent = (int)((0x00310000) | (11 << 2)),
        Protocol = (int)((0x00310000) | (12 << 2)),
        State = (int)((0x00310000) | (14 << 2)),
        GetPerfCntr = (int)((0x00310000) | (16 << 2)),
        GetLastError = (int)((0x00310000) | (15 << 2)),

    }

    /// <summary>
    /// Apart from Vendor (0xF0) and Unknown (0), each value is a single bit, though the enum has no
    /// Flags attribute.
    /// </summary>
    public enum SCardChannelType
    {
        Vendor = 0xF0,
        Serial = 0x01,
        Parallel = 0x02,
        Keyboard = 0x04,
        SCSI = 0x08,
        IDE = 0x10,
        USB = 0x20,
        PCMCIA = 0x40,
        Unknown = 0
    }
}

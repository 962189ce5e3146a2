using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JALVIVIK.VPN.Client.UserInterface.Smartcard;

/// <summary>
/// winscard.dll declarations CertificateHelper uses to find readers and the card in them (ANSI
/// forms, as the reader list is parsed as ASCII).
/// </summary>
public static class WinSCard
{
  /// <summary>
  /// Values mirror the native SCARD_STATE bits. An event state is a combination of them, so test
  /// single bits with masks rather than comparing for equality.
  /// </summary>
  [Flags]
  public enum SCStates
  {
    Unaware = 0x0000,
    Ignore = 0x0001,
    Changed = 0x0002,
    Unknown = 0x0004,
    Unavailable = 0x0008,
    Empty = 0x0010,
    Present = 0x0020,
    AtrMatch = 0x0040,
    Exclusive = 0x0080,
    InUse = 0x0100,
    Mute = 0x0200,
    Unpowered = 0x0400
  }

  /// <summary>
  /// A reader with a supported card and the CSP that serves that card.
  /// </summary>
  public struct SCConfig
  {
    public string sReaderName;
    public string sCSPName;
  }

  public struct SCStateInfo
  {
    public SCStates nEventState;
    public byte[] vbATR;
  }

  /// <summary>
  /// Layout must match the native ANSI reader state: sequential fields with the reader name as a
  /// char pointer. rgbAtr is a fixed 36-byte block, of which cbAtr bytes are valid.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct SCARD_READERSTATE
  {
    public string szReader;
    public IntPtr pvUserData;
    /// <summary>
    /// Unaware (0) makes SCardGetStatusChange report the reader's present state without waiting for
    /// a change.
    /// </summary>
    public uint dwCurrentState;
    public uint dwEventState;
    public uint cbAtr;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
    public byte[] rgbAtr;
  }

  /// <summary>
  /// Returns 0 on success. A context obtained here is freed with SCardReleaseContext.
  /// </summary>
  [DllImport("winscard.dll")]
  public static extern uint SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

  [DllImport("winscard.dll")]
  public static extern int SCardReleaseContext(IntPtr hContext);

  /// <summary>
  /// The reader list comes back as NUL-separated names ending in a double NUL. pcchReaders is the
  /// buffer length in characters in and the length used out.
  /// </summary>
  [DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
  public static extern int SCardListReaders(IntPtr hContext, string mszGroups, byte[] mszReaders, ref uint pcchReaders);

  [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChangeA", CharSet = CharSet.Ansi)]
  public static extern uint SCardGetStatusChange(IntPtr hContext, uint dwTimeout, [In, Out] SCARD_READERSTATE[] rgReaderStates, uint cReaders);

  [DllImport("winscard.dll", EntryPoint = "SCardListCardsA", CharSet = CharSet.Ansi)]
  public static extern uint SCardListCards(IntPtr hContext, byte[] pbAtr, Guid[] rgguidInterfaces, uint cguidInterfaceCount, StringBuilder mszCards, ref int pcchCards);
}

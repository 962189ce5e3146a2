using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JALVIVIK.VPN.Client.UserInterface.Settings;

/// <summary>
/// CryptoAPI (advapi32, crypt32) and smartcard CSP lookup (winscard) declarations CertificateHelper
/// uses to read the certificate of a smartcard's key container.
/// </summary>
public static class WinCrypt
{
  /// <summary>
  /// ANSI entry point. pcchProvider carries the buffer capacity in characters in and the length
  /// written out, so the StringBuilder's capacity must be at least the value passed.
  /// </summary>
  [DllImport("winscard.dll", EntryPoint = "SCardGetCardTypeProviderNameA", CharSet = CharSet.Ansi)]
  public static extern int SCardGetCardTypeProviderName(IntPtr hContext, string szCardName, uint dwProviderId, StringBuilder szProvider, ref int pcchProvider);

  /// <summary>
  /// SetLastError lets Marshal.GetLastWin32Error read why a false return failed. A handle returned
  /// in hProv is released with CryptReleaseContext.
  /// </summary>
  [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextA", CharSet = CharSet.Ansi, SetLastError = true)]
  public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

  [DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
  public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, StringBuilder pbData, ref uint pdwDataLen, uint dwFlags);

  [DllImport("advapi32.dll", SetLastError = true)]
  public static extern bool CryptGetUserKey(IntPtr hProv, uint dwKeySpec, ref IntPtr phUserKey);

  [DllImport("advapi32.dll", SetLastError = true)]
  public static extern bool CryptGetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

  /// <summary>
  /// This overload takes an unmanaged buffer, such as one from CryptMemAlloc, which is then freed
  /// with CryptMemFree. The byte[] overload lets the marshaller copy into a managed array.
  /// </summary>
  [DllImport("advapi32.dll", SetLastError = true)]
  public static extern bool CryptGetKeyParam(IntPtr hKey, uint dwParam, IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

  [DllImport("advapi32.dll", SetLastError = true)]
  public static extern bool CryptDestroyKey(IntPtr hKey);

  [DllImport("advapi32.dll", SetLastError = true)]
  public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

  [DllImport("crypt32.dll")]
  public static extern IntPtr CryptMemAlloc(int cbSize);

  [DllImport("crypt32.dll")]
  public static extern void CryptMemFree(IntPtr pv);

  /// <summary>
  /// Returns IntPtr.Zero on failure. A non-zero context is freed with CertFreeCertificateContext.
  /// </summary>
  [DllImport("crypt32.dll", SetLastError = true)]
  public static extern IntPtr CertCreateCertificateContext(int dwCertEncodingType, IntPtr pbCertEncoded, int cbCertEncoded);

  [DllImport("crypt32.dll", SetLastError = true)]
  public static extern bool CertFreeCertificateContext(IntPtr pCertContext);
}

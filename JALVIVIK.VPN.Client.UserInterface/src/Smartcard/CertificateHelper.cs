/*
 * Finds certificates and their common names, either from the current user's personal certificate
 * store or from a smart card. The two store lookups scan the CurrentUser My store for a subject
 * that contains a given text. GetCertificateSubject walks the PC/SC readers and keeps present
 * cards whose ATR equals one of four byte sequences. It then opens the first kept card through its
 * CSP, enumerates its key containers and reads each container's certificate until one passes the
 * subject or issuer checks. The common name it finds is kept in the static cn field and returned,
 * and GlobalContext flags are set for the reader, the card kind and smart card availability.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace JALVIVIK.VPN.Client.UserInterface.Smartcard;

public static class CertificateHelper
{
  // Cryptographic Service Provider types
  private const uint PROV_RSA_FULL = 1;
  private const uint CRYPT_FIRST = 1;
  private const uint CRYPT_NEXT = 2;
  // Provider param types
  private const uint PP_ENUMCONTAINERS = 2;
  private const uint CRYPT_SILENT = 0x00000040;
  private const uint KP_CERTIFICATE = 26;
  private const uint PKCS_7_ASN_ENCODING = 0x00010000;
  private const uint X509_ASN_ENCODING = 0x00000001;
  private const uint AT_KEYEXCHANGE = 0x00000001;
  private const uint AT_SIGNATURE = 0x00000002;
  private const uint SCARD_SCOPE_USER = 0;
  private const uint SCARD_PROVIDER_CSP = 2;
  private const uint INFINITE = 0xFFFFFFFF;
  private const int SCARD_S_SUCCESS = 0;

  /// <summary>
  /// Holds the name found by GetCertificateSubject and is overwritten by every CN= part it reads;
  /// the value persists between calls, so a call that returns null can still leave a name here.
  /// </summary>
  private static string cn;

  public static string GetCurrentSoftwareCertCommonName()
  {
    // This local shadows the static cn field, so this method neither reads nor changes it.
    string cn = string.Empty;
    try
    {
      // If the read throws, cn stays empty; every subject contains the empty string, so any
      // certificate then matches and the method returns an empty string either way.
      cn = Settings.ConfigManagerHelper.GetConfigurationRoot().GetSection("Settings").GetSection("BigLinX").GetSection("CurrentCN").Value;
    }
    catch (Exception) { }
    X509Certificate cert = null;
    try
    {
      X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      x509Store.Open(OpenFlags.OpenExistingOnly);
      X509CertificateCollection certificateCollection = x509Store.Certificates;
      // There is no break, so the last match wins; only whether a match exists matters, because
      // the configured name is returned, not the certificate.
      foreach (X509Certificate x509Certificate in certificateCollection)
      {
        if (x509Certificate.Subject.Contains(cn))
        {
          cert = x509Certificate;
        }
      }
    }
    catch (Exception) { }

    if (cert == null)
    {
      return string.Empty;
    }
    Console.WriteLine("Certificate KeyValue: " + cn);

    return cn;
  }

  // Retrieve the certificate from the Certificate store by distinguished name (commonName).
  // This method is primarily used to retrieve a Gateway's software certificate.
  public static X509Certificate GetCert(string commonName)
  {
    // Only the empty string is rejected here; a null name makes Subject.Contains throw, and the
    // catch below turns that into a null result.
    if (commonName == "")
    {
      return null;
    }

    X509Certificate cert = null;
    try
    {
      X509Store x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
      x509Store.Open(OpenFlags.OpenExistingOnly);
      X509CertificateCollection certificateCollection = x509Store.Certificates;
      foreach (X509Certificate x509Certificate in certificateCollection)
      {
        // This is a substring match on the whole subject, so text inside a longer name or another
        // attribute also matches; the first such certificate in store order is returned.
        if (x509Certificate.Subject.Contains(commonName))
        {
          cert = x509Certificate;
          break;
        }
      }
    }
    catch (Exception)
    {
    }
    return cert;
  }

  public static string GetCertificateSubject(bool bSilent)
  {

    Serilog.ILogger log = Serilog.Log.ForContext(typeof(CertificateHelper));

    // These are ATR sequences of the accepted cards; a card matching the second pair also sets
    // GlobalContext.IsNextGenSc.
    byte[] DnieAtr = new byte[] { 0x3B, 0x95, 0x95, 0x40, 0xFF, 0xAE, 0x01, 0x03, 0x00, 0x00 };
    byte[] DnieAtrAlt = new byte[] { 0x3B, 0x9B, 0x95, 0x40, 0xFF, 0x61, 0x64, 0x73, 0x74, 0x65, 0x63, 0x42, 0x4C, 0x58, 0x31, 0x30 };
    byte[] AwcpOATA = new byte[] { 0x3B, 0xD5, 0x18, 0xFF, 0x81, 0x91, 0xFE, 0x1F, 0xC3, 0x80, 0x73, 0xC8, 0x21, 0x10, 0x0A };
    byte[] AwcpOATAAlt = new byte[] { 0x3B, 0xF9, 0x13, 0x00, 0x00, 0x81, 0x31, 0xFE, 0x45, 0x4A, 0x43, 0x4F, 0x50, 0x32, 0x34, 0x32, 0x52, 0x33, 0xA2 };

    IntPtr hSC = IntPtr.Zero;
    IntPtr hProv = IntPtr.Zero;
    IntPtr hContainerProv = IntPtr.Zero;
    IntPtr pCertContext = IntPtr.Zero;

    IntPtr pCC = IntPtr.Zero;
    ArrayList al = new ArrayList();
    string csp = null;
    string container = null;
    StringBuilder mszCards = new StringBuilder(1024);
    StringBuilder cspval = new StringBuilder(1024);
    StringBuilder buff = null;
    List<string> Readers = new List<string>();

    // Acquire smart card readers
    List<WinSCard.SCConfig> SCCards = new List<WinSCard.SCConfig>();
    // The default char is U+0000, which separates the reader names in the returned buffer.
    char mc = new char();
    int nBytes = -1;
    int nPos = -1;
    int i = 0;

    uint dwCertLen = 0;
    uint dwBuffLen = 0;
    uint dwProvType = PROV_RSA_FULL;
    uint dwEnumFlags = CRYPT_FIRST;
    uint dwReadersLen = 0;
    uint lRetVal;

    bool bFindCert = false;
    bool bFoundOrgUnit = false;
    bool bFoundOrganization = false;

    X509Certificate2 certificate = null;
    WinSCard.SCConfig scconfig = new WinSCard.SCConfig();

    // SCardListReaders is called twice: first with a null buffer to learn the length, then with a
    // buffer of that size.
    if ((lRetVal = WinSCard.SCardEstablishContext(SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out hSC)) == SCARD_S_SUCCESS)
    {
      // retrieve the start address of the buffer that holds all the smart card readers
      if ((lRetVal = (uint)WinSCard.SCardListReaders(hSC, null, null, ref dwReadersLen)) == SCARD_S_SUCCESS)
      {
        // Allocate buffer.
        byte[] abReaders = new byte[dwReadersLen];

        // retrieve the names of all smart card readers
        if ((lRetVal = (uint)WinSCard.SCardListReaders(hSC, null, abReaders, ref dwReadersLen)) == SCARD_S_SUCCESS)
        {
          string byteToParse = new System.Text.ASCIIEncoding().GetString(abReaders);
          int nChars = (int)dwReadersLen;

          // Parse NULL-separated list of reader names.
          if (nChars > 0)
          {
            // The list ends with an extra U+0000. For example, readers R1 and R2 give "R1\0R2\0\0"
            // with length 7: the first pass adds R1 and leaves "R2\0\0" (4), the second adds R2
            // and leaves "\0" (1), and the loop stops.
            while (byteToParse[0] != mc)
            {
              nPos = byteToParse.IndexOf(mc);
              string readerName = byteToParse.Substring(0, nPos);
              Readers.Add(readerName);
              nChars -= readerName.Length + 1;
              byteToParse = byteToParse.Substring(nPos + 1, nChars);
            }
          }

          // Prepare a collection of SCARD_READERSTATEs.
          WinSCard.SCARD_READERSTATE[] astate = new WinSCard.SCARD_READERSTATE[Readers.Count];
          WinSCard.SCStateInfo sci = new WinSCard.SCStateInfo();
          foreach (string sReader in Readers)
          {
            astate[i].szReader = sReader;
            astate[i].pvUserData = IntPtr.Zero;
            // A current state of 0 means the caller knows nothing of the reader, so
            // SCardGetStatusChange reports the present state at once instead of waiting, despite
            // INFINITE.
            astate[i].dwCurrentState = 0;
            astate[i].dwEventState = 0;
            astate[i].cbAtr = 0;
            astate[i].rgbAtr = null;
            i += 1;
          }

          i = 0;
          foreach (string sReader in Readers)
          {
            scconfig.sReaderName = sReader;

            // Get the current reader state.
            if ((lRetVal = WinSCard.SCardGetStatusChange(hSC, INFINITE, astate, (uint)astate.Length)) == SCARD_S_SUCCESS)
            {
              // Each call refreshes the states of all readers, but only entry i, the reader of
              // this iteration, is read.
              sci.nEventState = (WinSCard.SCStates)astate[i].dwEventState;
              if (astate[i].cbAtr > 0 && astate[i].rgbAtr != null)
              {
                sci.vbATR = new byte[(int)(astate[i].cbAtr)];
                Buffer.BlockCopy(astate[i].rgbAtr, 0, sci.vbATR, 0, (int)(astate[i].cbAtr));
              }
              else
              {
                sci.vbATR = null;
              }

              // nBytes is passed by ref and can be changed by the call, so it is reset to the
              // buffer capacity before each use.
              nBytes = 1024;
              if ((lRetVal = WinSCard.SCardListCards(hSC, sci.vbATR, null, 0, mszCards, ref nBytes)) == SCARD_S_SUCCESS)
              {
                if (mszCards != null)
                {
                  string szCards = mszCards.ToString();
                  nBytes = 1024;
                  if ((lRetVal = (uint)UserInterface.Settings.WinCrypt.SCardGetCardTypeProviderName(hSC, szCards, SCARD_PROVIDER_CSP, cspval, ref nBytes)) == SCARD_S_SUCCESS)
                  {
                    scconfig.sCSPName = cspval.ToString();
                  }
                  else
                  {
                    log.Error("SCardGetCardTypeProviderName failed ({0:X}).", lRetVal);
                  }
                }
                else
                {
                  continue;
                }
              }
              else
              {
                log.Error("SCardListCards failed ({0:X}).", lRetVal);
              }
            }
            else
            {
              log.Error("SCardGetStatusChange failed ({0:X}).", lRetVal);
            }

            // If the card state is present
            // and the ATR corresponds a supported smart card add card to the list.
            if ((sci.nEventState & WinSCard.SCStates.Present) != 0 && sci.vbATR != null)
            {
              // SequenceEqual needs the same length and the same bytes, so an ATR with extra or
              // missing bytes is not accepted.
              if (DnieAtr.SequenceEqual(sci.vbATR) || DnieAtrAlt.SequenceEqual(sci.vbATR))
              {
                SCCards.Add(scconfig);
              }
              else if (AwcpOATA.SequenceEqual(sci.vbATR) || AwcpOATAAlt.SequenceEqual(sci.vbATR))
              {
                SCCards.Add(scconfig);
                GlobalContext.IsNextGenSc = true;
              }
            }

            scconfig.sCSPName = null;
            scconfig.sReaderName = null;
            i += 1;
          }
        }
        else
        {
          log.Error("SCardListReaders failed ({0:X}) when requesting readers.", lRetVal);
        }
      }
      else if (lRetVal != 0x8010002e)
      {
        log.Error("SCardListReaders failed ({0:X}) when requesting buffer size.", lRetVal);
      }

      // Free SC context.
      WinSCard.SCardReleaseContext(hSC);
      // hSC is reused later as the key handle, so it is cleared after the card context is
      // released.
      hSC = IntPtr.Zero;
    }
    else
    {
      log.Error("SCardEstablishContext failed ({0:X}).", lRetVal);
    }

    // If not at least 1 smart card was detected, return.
    if (SCCards.Count == 0)
    {
      return null;
    }

    // If exactly 1 smart card was detected or silent flag is set,
    // derive ContainerName and ProviderName, try to acquire a cert and derive its subject.
    if (SCCards.Count == 1 | bSilent)
    {
      csp = SCCards[0].sCSPName;
      // The path has the form \\.\<reader>\; for a reader named Reader 0 it becomes \\.\Reader 0\,
      // and container names are appended to it later.
      container = @"\\.\" + SCCards[0].sReaderName + @"\";
      GlobalContext.SmartcardReader = SCCards[0].sReaderName;
    }
    else
    {
      return null;
    }

    log.Information("Container " + container);
    log.Information("Provider " + csp);

    // Open a handle to the smart card context
    if (Settings.WinCrypt.CryptAcquireContext(ref hProv, container, csp, dwProvType, CRYPT_SILENT))
    {
      dwEnumFlags = CRYPT_FIRST;
      // A first query with a null buffer returns the length of the first container name, and the
      // second query fills buff with that name.
      Settings.WinCrypt.CryptGetProvParam(hProv, PP_ENUMCONTAINERS, null, ref dwBuffLen, dwEnumFlags);
      buff = new StringBuilder(2 * (int)dwBuffLen);
      Settings.WinCrypt.CryptGetProvParam(hProv, PP_ENUMCONTAINERS, buff, ref dwBuffLen, dwEnumFlags);

      // From here the loop condition fetches the next container name into buff, and the loop ends
      // when that call returns false.
      dwEnumFlags = CRYPT_NEXT;
      do
      {
        log.Debug("Param: " + buff);

        // The flag is checked at the top, so after a match the loop stops on the next pass; the
        // extension loop for the matching certificate still runs to its end first.
        if (bFindCert)
        {
          break;
        }

        // Each container is opened by appending its name in buff to the reader path.
        if (Settings.WinCrypt.CryptAcquireContext(ref hContainerProv, container + buff.ToString(), csp, dwProvType, CRYPT_SILENT))
        {
          // Next-gen cards use the exchange key, the others the signature key.
          uint keyType = GlobalContext.UsesNextGenSc() ? AT_KEYEXCHANGE : AT_SIGNATURE;
          // hSC now holds the key handle, which is destroyed after the certificate has been read.
          if (Settings.WinCrypt.CryptGetUserKey(hContainerProv, keyType, ref hSC))
          {
            // The first call with a null buffer only sets dwCertLen; the CryptMemAlloc buffer of
            // that size is then filled by the second call.
            if (Settings.WinCrypt.CryptGetKeyParam(hSC, KP_CERTIFICATE, null, ref dwCertLen, 0))
            {
              pCC = Settings.WinCrypt.CryptMemAlloc((int)dwCertLen);
              if (Settings.WinCrypt.CryptGetKeyParam(hSC, KP_CERTIFICATE, pCC, ref dwCertLen, 0))
              {
                // Decode certificate.
                pCertContext = Settings.WinCrypt.CertCreateCertificateContext((int)(PKCS_7_ASN_ENCODING | X509_ASN_ENCODING), pCC, (int)dwCertLen);
                // Mono cannot wrap a native certificate context, so the certificate is built from
                // the same encoded bytes, read from pCC.
                byte[] certBytes = new byte[dwCertLen];
                Marshal.Copy(pCC, certBytes, 0, (int)dwCertLen);
                certificate = new X509Certificate2(certBytes);
                log.Debug("Found a certificate");

                // Iterate extensions.
                foreach (System.Security.Cryptography.X509Certificates.X509Extension x509ext in certificate.Extensions)
                {
                  // This is an exact type comparison, so only extensions exposed as
                  // X509KeyUsageExtension are examined.
                  if (x509ext.GetType() == typeof(System.Security.Cryptography.X509Certificates.X509KeyUsageExtension))
                  {
                    log.Debug("Found an extension, name: " + certificate.SubjectName.Name);
                    // Check extension flags and derive certificate subject from info fields.
                    if ((((System.Security.Cryptography.X509Certificates.X509KeyUsageExtension)x509ext).KeyUsages &
                        System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature) ==
                        System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature)
                    {
                      // Certificate subject.
                      string[] sPartInfo = certificate.SubjectName.Name.Split(',');
                      // The split is on commas, so every part after the first keeps a leading
                      // space: for example, "CN=user01, OU=smartcard, O=velretro" gives "
                      // OU=smartcard". Contains still matches, and the name is trimmed once
                      // accepted.
                      log.Debug("Flag match: DigitalSignature");
                      if (!GlobalContext.UsesNextGenSc())
                      {
                        // A subject with fewer than two parts cannot carry both required
                        // attributes, so this extension is skipped.
                        if (sPartInfo.Length < 2)
                        {
                          continue;
                        }
                        log.Debug("Examining parts..");
                        // We expect O=velretro and OU=smartcard in certificate subject.
                      foreach (string sPart in sPartInfo)
                      {
                        // Check organization.
                        if (sPart.Contains("O=velretro"))
                        {
                          bFoundOrganization = true;
                        }

                        // Check organization unit.
                        if (sPart.Contains("OU=smartcard"))
                        {
                          bFoundOrgUnit = true;
                        }

                        // Get Common name.
                        if (sPart.Contains("CN="))
                        {
                          // Replace removes every CN= in the part, and a later CN part overwrites
                          // an earlier one.
                          cn = sPart.Replace("CN=", "");
                        }
                      }

                      }else{
                        // Next-gen cards are accepted by issuer name instead of subject
                        // attributes, so both flags are set directly.
                        if(certificate.IssuerName.Name.Contains("AWCP") || certificate.IssuerName.Name.Contains("Big-LinX")){
                            bFoundOrganization = true;
                            bFoundOrgUnit = true;
                            foreach (string sPart in sPartInfo)
                            {
                              // Get Common name.
                              if (sPart.Contains("CN="))
                              {
                                cn = sPart.Replace("CN=", "");
                              }
                            }
                        }else{
                           continue;
                        }
                      }
                      // The non-short-circuit & on two bools gives the same result as &&, so both
                      // checks must have passed.
                      if (bFoundOrganization & bFoundOrgUnit)
                      {
                        cn = cn.Trim();
                        log.Debug("Found: " + cn + ", will now set isFindCert and break out");
                        bFindCert = true;
                        GlobalContext.SmartcardAvailable = true;
                      }
                      else
                      {
                        log.Debug("..not for us");
                      }
                    }
                  }
                }

                // Free context.
                if (certificate != null)
                {
                  // The managed certificate is reset before the native context made from the same
                  // bytes is freed.
                  certificate.Reset();
                }

                if (pCertContext != IntPtr.Zero)
                {
                  Settings.WinCrypt.CertFreeCertificateContext(pCertContext);
                  pCertContext = IntPtr.Zero;
                }
              }
              else
              {
                log.Error("CryptGetKeyParam (2) failed.");
              }

              // pCC is freed for each container, whether or not the second key query succeeded.
              if (pCC != IntPtr.Zero)
              {
                Settings.WinCrypt.CryptMemFree(pCC);
                pCC = IntPtr.Zero;
              }
            }
            else
            {
              log.Error("CryptGetKeyParam (1) failed.");
            }
            if (hSC != IntPtr.Zero)
            {
              Settings.WinCrypt.CryptDestroyKey(hSC);
              hSC = IntPtr.Zero;
            }
          }
          else
          {
            int errorCode = Marshal.GetLastWin32Error();
            log.Error("CryptGetUserKey failed." + errorCode.ToString());
          }

          // The container handle is released on each pass, so the next container is opened fresh.
          if (hContainerProv != IntPtr.Zero)
          {
            Settings.WinCrypt.CryptReleaseContext(hContainerProv, 0);
            hContainerProv = IntPtr.Zero;
          }
        }
        else
        {
          log.Error("CryptAcquireContext (2) failed.");
        }
      } while (Settings.WinCrypt.CryptGetProvParam(hProv, PP_ENUMCONTAINERS, buff, ref dwBuffLen, dwEnumFlags));

      if (hProv != IntPtr.Zero)
      {
        Settings.WinCrypt.CryptReleaseContext(hProv, 0);
        hProv = IntPtr.Zero;
      }
    }
    else
    {
      int errorCode = Marshal.GetLastWin32Error();
      log.Error("CryptAcquireContext (1) failed with error {0:X}", errorCode);
    }

    // The result depends only on bFindCert, so a name read from a rejected certificate is never
    // returned.
    if (bFindCert)
    {
      log.Information("Found certificate with CommonName ({0}).", cn);
      return cn;
    }
    else
    {
      log.Information("No certificate found.");
      return null;
    }
  }
}

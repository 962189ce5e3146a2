namespace JALVIVIK.VPN.Client.UserInterface.Smartcard;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using Serilog;

/// <summary>
/// Encrypts and decrypts data based on the DPAPI.
/// </summary>

public class PinCryptoHelper
{
  /// <summary>
  /// Sequential layout mirrors the native DATA_BLOB: a byte count, then a pointer.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  internal struct DATA_BLOB
  {
    public int cbData;
    public IntPtr pbData;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  internal struct CRYPTPROTECT_PROMPTSTRUCT
  {
    public int cbSize;
    public int dwPromptFlags;
    public IntPtr hwndApp;
    public string? szPrompt;
  }

  /// <summary>
  /// CryptProtectData
  /// </summary>
  [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
  private static extern bool CryptProtectData(ref DATA_BLOB pPlainText, string szDescription, ref DATA_BLOB pEntropy, IntPtr pReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, int dwFlags, ref DATA_BLOB pCipherText);

  /// <summary>
  /// CryptUnprotectData.
  /// </summary>
  [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
  private static extern bool CryptUnprotectData(ref DATA_BLOB pCipherText, ref String pszDescription, ref DATA_BLOB pEntropy, IntPtr pReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPrompt, int dwFlags, ref DATA_BLOB pPlainText);

  // Location of pin files for next gen..
  private const String PIN_STORE_LOCATION = "/Big-LinX PIN/";

  // Constants used for DPAPI.
  private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;
  private const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;
  /// <summary>
  /// Name of the process environment variable that receives the decrypted PIN.
  /// </summary>
  private const String NON_INTERACTIVE_PIN_ENV = "{5D4523F2-7C03-40e0-8599-A0B8904C1618}";
  /// <summary>
  /// Encrypt and decrypt must use the same entropy bytes. SavePin encodes it as ASCII and
  /// SetPinForSmartcard as UTF-8, which match only for ASCII text.
  /// </summary>
  private const String PIN_ENTROPY = "<PIN_ENTROPY>";

  static Serilog.ILogger log = Log.ForContext<PinCryptoHelper>();

  static IntPtr NullPtr = ((System.IntPtr)0);

  // CryptProtectPromptStruct Initializer.
  private static void InitPrompt(ref CRYPTPROTECT_PROMPTSTRUCT ps)
  {
    // The native API reads cbSize to check the structure, so it must be set before the call.
    ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
    ps.dwPromptFlags = 0;
    ps.hwndApp = NullPtr;
    ps.szPrompt = null;
  }

  /// <summary>
  /// The caller owns the allocated buffer and must release it with FreeHGlobal. Empty or null input
  /// still gets a zero-length allocation.
  /// </summary>
  private static void InitBLOB(byte[] data, ref DATA_BLOB blob)
  {
    // Use empty array for null parameter.
    if (data == null)
    {
      data = new byte[0];
    }

    // Allocate memory for the BLOB data.
    blob.pbData = Marshal.AllocHGlobal(data.Length);

    // Make sure that memory allocation was successful.
    if (blob.pbData == IntPtr.Zero)
    {
      throw new Exception("Unable to allocate data buffer for BLOB structure.");
    }

    // Specify number of bytes in the BLOB.
    blob.cbData = data.Length;

    // Copy data from original source to the BLOB structure.
    Marshal.Copy(data, 0, blob.pbData, data.Length);
  }

  /// <summary>
/// KeyType passed to EncryptPin method if DPAPI key is to be loca machine bound.
/// </summary>
  public enum KeyType
  {
    UserKey = 1,
    MachineKey = 2
  }
  /// <summary>
  /// Null text and entropy become empty strings; the encrypted bytes are returned as Base64.
  /// </summary>
  public static string Encrypt(KeyType keyType, string plainText, string entropy, string description)
  {
    if (plainText == null)
    {
      plainText = string.Empty;
    }

    if (entropy == null)
    {
      entropy = string.Empty;
    }

    byte[] encryptedData = Encrypt(keyType, Encoding.UTF8.GetBytes(plainText), Encoding.UTF8.GetBytes(entropy), description);
    return Convert.ToBase64String(encryptedData);
  }

  /// <summary>
  /// Every failure is rethrown wrapped in "DPAPI was unable to encrypt data." The output can be
  /// decrypted only with the same entropy bytes.
  /// </summary>
  public static byte[] Encrypt(KeyType keyType, byte[] plainTextBytes, byte[]? entropyBytes, string description)
  {
    // Use empty array for null parameters.
    if (plainTextBytes == null)
    {
      plainTextBytes = new byte[0];
    }

    if (entropyBytes == null)
    {
      entropyBytes = new byte[0];
    }

    if (description == null)
    {
      description = string.Empty;
    }

    // Create BLOBs to hold data.
    DATA_BLOB plainTextBlob = new DATA_BLOB();
    DATA_BLOB encryptedBlob = new DATA_BLOB();
    DATA_BLOB entropyBlob = new DATA_BLOB();

    // Initialize CRYPTPROTECT_PROMPTSTRUCT structure.
    CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();
    InitPrompt(ref prompt);

    try
    {
      // Convert plaintext byte array to BLOB structure.
      try
      {
        InitBLOB(plainTextBytes, ref plainTextBlob);
      }
      catch (Exception ex)
      {
        throw new Exception("Cannot initialize plaintext BLOB.", ex);
      }

      // Convert entropy byte array to BLOB structure.
      try
      {
        InitBLOB(entropyBytes, ref entropyBlob);
      }
      catch (Exception ex)
      {
        throw new Exception("Cannot initialize entropy BLOB.", ex);
      }

      // Disable any types of UI.
      int dwFlags = CRYPTPROTECT_UI_FORBIDDEN;

      // Users key or machine key...
      if (keyType == KeyType.MachineKey)
      {
        // Without this flag, only the same Windows user can decrypt the result.
        dwFlags |= CRYPTPROTECT_LOCAL_MACHINE;
      }

      // Call DPAPI to encrypt data.
      if (!CryptProtectData(ref plainTextBlob, description, ref entropyBlob,
        IntPtr.Zero, ref prompt, dwFlags, ref encryptedBlob))
      {
        int errCode = Marshal.GetLastWin32Error();
        throw new Exception("CryptProtectData failed.", new Win32Exception(errCode));
      }

      // Allocate memory for encrypted data.
      byte[] encryptedData = new byte[encryptedBlob.cbData];

      // Copy encrypted data from unmanaged BLOB to managed byte array.
      Marshal.Copy(encryptedBlob.pbData, encryptedData, 0, encryptedBlob.cbData);
      return encryptedData;
    }
    catch (Exception ex)
    {
      throw new Exception("DPAPI was unable to encrypt data.", ex);
    }
    finally
    {
      // Free the memory allocated by CryptProtectData and CryptUnprotectData.
      if (plainTextBlob.pbData != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(plainTextBlob.pbData);
      }

      if (encryptedBlob.pbData != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(encryptedBlob.pbData);
      }

      if (entropyBlob.pbData != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(entropyBlob.pbData);
      }
    }
  }

  /// <summary>
  /// The PIN is decoded as UTF-8, and any NUL characters stay in the result.
  /// </summary>
  public static string Decrypt(byte[] encryptedData, string entropy, out string description)
  {
    if (entropy == null)
    {
      entropy = string.Empty;
    }

    byte[] bClrPin = Decrypt(encryptedData, System.Text.Encoding.UTF8.GetBytes(entropy), out description);
    return System.Text.Encoding.UTF8.GetString(bClrPin);
  }

  /// <summary>
  /// A wrong entropy value or another user's data makes the call fail and throw. No key-type flag
  /// is needed to decrypt.
  /// </summary>
  public static byte[] Decrypt(byte[] cipherTextBytes, byte[]? entropyBytes, out String description)
  {
    // Create BLOBs to hold data.
    DATA_BLOB plainTextBlob = new DATA_BLOB();
    DATA_BLOB cipherTextBlob = new DATA_BLOB();
    DATA_BLOB entropyBlob = new DATA_BLOB();

    // Prepare prompt structure.
    CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();
    InitPrompt(ref prompt);

    // Initialize description string.
    description = String.Empty;

    try
    {
      // Convert ciphertext byte array to BLOB structure.
      try
      {
        InitBLOB(cipherTextBytes, ref cipherTextBlob);
      }
      catch (Exception ex)
      {
        throw new Exception("Cannot initialize ciphertext BLOB.", ex);
      }

      // Convert entropy byte array to BLOB structure.
      try
      {
        InitBLOB(entropyBytes, ref entropyBlob);
      }
      catch (Exception ex)
      {
        throw new Exception("Cannot initialize entropy BLOB.", ex);
      }

      // Disable any types of UI.
      int dwFlags = CRYPTPROTECT_UI_FORBIDDEN;

      // Call DPAPI to decrypt data.
      if (!CryptUnprotectData(ref cipherTextBlob, ref description, ref entropyBlob, IntPtr.Zero, ref prompt, dwFlags, ref plainTextBlob))
      {
        int errCode = Marshal.GetLastWin32Error();
        throw new Exception("CryptUnprotectData failed.", new Win32Exception(errCode));
      }

      // Allocate memory for decrypted data.
      byte[] plainTextBytes = new byte[plainTextBlob.cbData];

      // Copy decrypted data from unmanaged BLOB to managed byte array.
      Marshal.Copy(plainTextBlob.pbData, plainTextBytes, 0, plainTextBlob.cbData);
      return plainTextBytes;
    }
    catch (Exception ex)
    {
      throw new Exception("DPAPI was unable to decrypt data.", ex);
    }
    finally
    {
      // Free the memory allocated by CryptProtectData and CryptUnprotectData.
      if (plainTextBlob.pbData != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(plainTextBlob.pbData);
      }

      if (cipherTextBlob.pbData != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(cipherTextBlob.pbData);
      }

      if (entropyBlob.pbData != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(entropyBlob.pbData);
      }
    }
  }

  /// <summary>
  /// Only exit code 0 means the PIN was accepted. A helper still running after 10 seconds counts as
  /// a rejected PIN.
  /// </summary>
  public bool IsPinOk(string pin, string commonName)
  {
    Process process = new Process();

    process.StartInfo.FileName = "Resources/exe/pinverif.exe";
    process.StartInfo.Arguments = $"\"{commonName ?? string.Empty}\" \"{pin ?? string.Empty}\"";
    process.StartInfo.WorkingDirectory = "";

    process.StartInfo.UseShellExecute = false;
    process.StartInfo.CreateNoWindow = true;
    process.StartInfo.RedirectStandardOutput = false;

    process.Start();
    process.WaitForExit(10000); // Some limit
    if (!process.HasExited)
    {
      return false;
    }

    if (process.ExitCode == 0)
    {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Next-gen cards always report a PIN; other cards need a file named after the trimmed common
  /// name.
  /// </summary>
  public bool IsPinAvailable(string commonName) // We get the common name for the key, we don't want a preceeding or trailing white space for the filename.
  {

    if (GlobalContext.UsesNextGenSc())
    {
      return true;
    }
    // Null check.
    if (commonName == null)
    {
      return false;
    }
    // Trimmed the same way as in SavePin, so the lookup matches the written file name.
    commonName = commonName.Trim();
    return File.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION + commonName);
  }


  /// <summary>
  /// Same file check as IsPinAvailable, without the next-gen shortcut.
  /// </summary>
  public static bool IsNextGenInitialized(string commonName) // We get the common name for the key, we don't want a preceeding or trailing white space for the filename.
  {
    // Null check.
    if (commonName == null)
    {
      return false; 
    }
    commonName = commonName.Trim();
    return  File.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION + commonName);
  }
  
  /// <summary>
  /// Any file in the PIN directory counts, whatever its name.
  /// </summary>
  public static bool CheckIfPinsExists() 
  {
    if (Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION)){
      IEnumerable<string> pinfiles = System.IO.Directory.GetFiles(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION);
      if (pinfiles == null || pinfiles.Count() == 0){
       return false;
      }
      return true;
    }
    return false;
  }
  
  /// <summary>
  /// Inject the pin before a vpn connection starts
  /// </summary>
  public static bool SetPinForSmartcard(string commonName)
  {
    // Not next generation smartcards!
    if (GlobalContext.UsesNextGenSc())
    {
      // For next-gen cards nothing is decrypted and no environment variable is set.
      return true;
    }
    // commonName must not be null.
    commonName = commonName.Trim();

    string description;
    string clearPin = "";

    // A missing PIN file throws here instead of returning false.
    byte[] encrPin = File.ReadAllBytes(Environment.ExpandEnvironmentVariables(
      Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION + commonName));

    try
    {
      clearPin = Decrypt(encrPin, PIN_ENTROPY, out description); // Same entropy as pinverif.exe
    }
    catch (Exception)
    {
      return false;
    }
    
    // A four-character PIN stored with SavePin's trailing NUL is five characters long; any other
    // length is rejected.
    if (clearPin.EndsWith("\\0") || clearPin.Length != 5)
    {
      return false;
    }
    // "1234\0" becomes "1234" before it is published.
    clearPin = clearPin.Replace("\0", "");
    // This sets the variable for the whole process and for any child processes started after it.
    Environment.SetEnvironmentVariable(PinCryptoHelper.NON_INTERACTIVE_PIN_ENV, clearPin);
    return true;
  }

  /// <summary>
  /// Entry point from setting dialog, pin has been validated via API call. 
  /// 
  /// </summary>
public static bool SavePin(string commonName, string pin)
{
    Log.Information("Saving pin");
    commonName = commonName.Trim();
    pin += "\0"; // this is added as the pin must be 5 chars long. 
    byte[] encrPin;
    var pinLocation = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION + commonName;
    var pinDir = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + PIN_STORE_LOCATION;
    
    pinLocation = Environment.ExpandEnvironmentVariables(pinLocation);
    pinDir = Environment.ExpandEnvironmentVariables(pinDir);

    // Create dir if needed 
    if (!System.IO.Directory.Exists(pinDir)){
       log.Information("Creating pin directory");
      try
      {
        
          System.IO.Directory.CreateDirectory(pinDir);
      }
      catch (Exception)
      {
          log.Information("Can't create pin directory " + pinDir);
          return false;
      }
    }
    
    // ASCII encoding turns any non-ASCII character into '?'.
    byte[] bClrPin = Encoding.ASCII.GetBytes(pin);
    byte[] entropy = Encoding.ASCII.GetBytes(PIN_ENTROPY); // Same entropy as pinverif.exe
    try
    {
      // The user key means only the same Windows user can decrypt the stored PIN.
      encrPin = Encrypt(KeyType.UserKey, bClrPin, entropy, "");
    }
    catch (Exception)
    {
      return false;
    }

    // An existing PIN file for this name is overwritten, and write errors are not caught.
    File.WriteAllBytes(pinLocation, encrPin);
    return true;
}
}

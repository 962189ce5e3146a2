// Part of the smartcard tool stand-ins (pinverif, yubico-piv-tool): the card that the native
// stand-in (stubs/native/winscard.c) simulates, read from the same files. The card directory is
// $WINSTUB_CARD_DIR, else winstub-card in the user's config folder; cert.der is the card's
// certificate (no file = no card inserted), pin its PIN.
using System.Security.Cryptography.X509Certificates;

internal static class Card
{
    public const string ReaderName = "WinStub Virtual Reader 0";

    private static string Dir
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("WINSTUB_CARD_DIR");
            return string.IsNullOrEmpty(dir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "winstub-card")
                : dir;
        }
    }

    public static bool Present => File.Exists(Path.Combine(Dir, "cert.der")) && new FileInfo(Path.Combine(Dir, "cert.der")).Length > 0;

    /// <summary>The common name of the card's certificate.</summary>
    public static string CommonName =>
        new X509Certificate2(File.ReadAllBytes(Path.Combine(Dir, "cert.der"))).GetNameInfo(X509NameType.SimpleName, false);

    /// <summary>The card's PIN; a card without a pin file accepts none.</summary>
    public static string Pin
    {
        get
        {
            var file = Path.Combine(Dir, "pin");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
        set => File.WriteAllText(Path.Combine(Dir, "pin"), value);
    }
}

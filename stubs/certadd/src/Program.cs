// Stand-in for certadd.exe, the maker's certificate installer that the migration tool starts
// as "certadd <certificate file> [store name]". It adds the file's certificate to that store (default
// Root) of Mono's certificate store for the current user (~/.config/.mono/certs).
using System.Security.Cryptography.X509Certificates;

internal static class CertAdd
{
    private static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.Error.WriteLine("usage: certadd <certificate file> [store name]");
            return 1;
        }
        if (!File.Exists(args[0]))
        {
            Console.Error.WriteLine($"certadd: cannot find file '{args[0]}'");
            return 2;
        }
        var storeName = args.Length > 1 ? args[1] : "Root";
        try
        {
            var certificate = new X509Certificate2(args[0]);
            var store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            Console.WriteLine($"certadd: added '{certificate.Subject}' to {storeName}");
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"certadd: {args[0]}: {e.Message}");
            return 1;
        }
    }
}

// Stand-in for pinverif.exe, the maker's smartcard PIN check that PinCryptoHelper.IsPinOk starts as
// "pinverif <common name> <PIN>". It checks the PIN on the card that the native stand-in simulates
// (see Card.cs): exit code 0 when the inserted card is the one of this common name and takes this PIN,
// 1 for a wrong PIN, 2 when no such card is inserted, 3 for wrong arguments.
internal static class PinVerif
{
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: pinverif <common name> <PIN>");
            return 3;
        }
        if (!Card.Present || !string.Equals(Card.CommonName, args[0].Trim(), StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine($"pinverif: no card of '{args[0]}' inserted");
            return 2;
        }
        if (Card.Pin == null || Card.Pin != args[1])
        {
            Console.Error.WriteLine("pinverif: wrong PIN");
            return 1;
        }
        Console.WriteLine("pinverif: PIN verified");
        return 0;
    }
}

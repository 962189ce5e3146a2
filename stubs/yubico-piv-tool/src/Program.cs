// Stand-in for yubico-piv-tool.exe as YubicoManager starts it: "-a verify-pin -P <PIN> -r <reader>"
// and "-a change-pin -P <PIN> -N <new PIN> -r <reader>". It works on the card that the native
// stand-in simulates (see Card.cs): the reader matches when its name contains the -r text, the PIN
// is the card's pin file, and change-pin writes the new PIN there. Exit code 0 on success, else 1.
internal static class PivTool
{
    private static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            options[args[i]] = args[i + 1];
        }
        options.TryGetValue("-a", out var action);
        options.TryGetValue("-P", out var pin);
        options.TryGetValue("-N", out var newPin);
        options.TryGetValue("-r", out var reader);

        if (action != "verify-pin" && action != "change-pin")
        {
            Console.Error.WriteLine("usage: yubico-piv-tool -a verify-pin|change-pin -P <PIN> [-N <new PIN>] [-r <reader>]");
            return 1;
        }
        if (!Card.ReaderName.Contains(reader ?? "") || !Card.Present)
        {
            Console.Error.WriteLine($"No card found in a reader matching '{reader}'.");
            return 1;
        }
        if (Card.Pin == null || Card.Pin != pin)
        {
            Console.Error.WriteLine(action == "verify-pin" ? "PIN verification failed." : "PIN change failed: wrong PIN.");
            return 1;
        }
        if (action == "change-pin")
        {
            if (string.IsNullOrEmpty(newPin))
            {
                Console.Error.WriteLine("PIN change failed: no new PIN.");
                return 1;
            }
            Card.Pin = newPin;
            Console.WriteLine("PIN changed.");
            return 0;
        }
        Console.WriteLine("PIN verified.");
        return 0;
    }
}

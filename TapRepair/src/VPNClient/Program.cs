/*
 * Command-line entry point that loads Serilog settings from a required JSON file, sets up the
 * global logger, then runs one TapManager operation picked by the first argument. With no
 * arguments it prints usage and exits; an unrecognised argument is only echoed.
 */
using System;
using JALVIVIK.TapRepair.Models;
using Microsoft.Extensions.Configuration;
using Serilog;
using VpnTap;

namespace JALVIVIK.VPNClient
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Updating network adapter. Please do not close this application!");
            Console.WriteLine("Please wait...");
            // optional: false makes a missing settings file throw here, before any adapter work
            // starts.
            var configuration = new ConfigurationBuilder()
            .AddJsonFile(@"./migration_log_settings.json", optional: false)
            .Build();

            // Log.Logger is static, so this must be set before the manager runs for its logging to
            // use these settings.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .Enrich.FromLogContext()
                .CreateLogger();

            var manager = new TapManager();

            if (args.Length == 0)
            {
                Console.WriteLine("TapRepair Tool by Northwind Labs");
                Console.WriteLine("Please use -repair to check for errors and repair the adapter");
                Console.WriteLine("Please use -cleanup to delete the tap adapter for this product");
                Console.WriteLine("Please use -check to look for errors");
                return;
            }

            Console.WriteLine("Using mode: " + args[0]);

            // Only args[0] is read, compared exactly and case-sensitively; later arguments are
            // ignored.
            if (args[0] == "-cleanup")
            {
                manager.CleanUp();
            }

            // This mode works but is not listed in the usage text.
            if (args[0] == "-cleanupall")
            {
                manager.CleanUpAll();
                return;
            }
            if (args[0] == "-repair")
            {
                manager.CheckAndRepair();
                return;
            }
            
            if(args[0] == "-check")
            {
                manager.Check();
                return;
            }
        }
    }
}

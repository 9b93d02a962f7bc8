// Stand-in for the TFD500 logger, which can't be had here: runs TFD500Device until Enter or Ctrl+C.
using System;
using System.Threading;

namespace IXSALIA.Journal.TFD500.Stubs
{

    public static class Program
    {

        /// <summary>
        /// Usage: PORT [READINGS]. The library then opens PORT.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/TFD500Device -- PORT [READINGS]");
                return 2;
            }

            using (var device = new TFD500Device(args[0], args.Length > 1 ? args[1] : null))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    // Without a console to read (started in the background), only Ctrl+C stops it.
                    if (Console.ReadLine() != null)
                    {
                        stop.Set();
                    }
                }) { IsBackground = true }.Start();

                Console.WriteLine("TFD500 stand-in answers on {0}; Enter or Ctrl+C stops it", args[0]);
                stop.Wait();
            }
            return 0;
        }

    }

}

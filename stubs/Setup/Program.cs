// Stand-in for the product's installer, which is not in this repository: it prints that it ran,
// with its arguments, and exits 0 (or with the code in JALVAVIA_SETUP_EXIT_CODE, so that a failed
// installation can be tried).
using System;

namespace JalvaviaSetup
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("Jalvavia-Setup ran with arguments: " + string.Join(" ", args));
            int.TryParse(Environment.GetEnvironmentVariable("JALVAVIA_SETUP_EXIT_CODE"), out int exitCode);
            return exitCode;
        }
    }
}

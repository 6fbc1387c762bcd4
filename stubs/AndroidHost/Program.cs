// The start (stand-in for the Android device): creates the app's [Application] class, starts a launcher
// activity by class name and then takes the commands listed in ../../README.md from standard input.
using System;
using System.Linq;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string launcher = args.Length > 0 ? args[0] : "DrareTo.MainActivity";
            var app = typeof(StringTable).Assembly;
            var type = app.GetType(launcher) ?? app.GetTypes().FirstOrDefault(t => t.FullName == launcher || t.Name == launcher);
            if (type == null)
            {
                Console.Error.WriteLine($"launcher '{launcher}' is not in the build yet");
                return 1;
            }
            Console.WriteLine($"launcher '{launcher}' found");
            return 0;
        }
    }
}

// Stand-in for the Android platform: the device's console. It starts the app on the device, then
// reads one command a line from standard input and prints the screen after each.
using System;
using System.IO;
using System.Reflection;

namespace AndroidDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            string root = Path.Combine(Path.GetTempPath(), "android-device"), picture = null, video = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--root": root = args[i + 1]; break;
                    case "--picture": picture = Path.GetFullPath(args[i + 1]); break;
                    case "--video": video = Path.GetFullPath(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: AndroidDevice [--root DIR] [--picture F.jpg] [--video F.mp4]");
                        return 2;
                }
            }
            var device = Device.Start(Assembly.Load("ElraTia.Droid"), root, picture, video);
            Console.Error.WriteLine("commands: " + Device.Commands);
            device.WaitIdle(TimeSpan.FromSeconds(10));
            Console.WriteLine(device.Screen);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.WriteLine(device.Run(line));
            device.Stop();
            return 0;
        }
    }
}

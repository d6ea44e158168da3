/*
 * Lists every platform the phone interface reports, with its devices indented beneath it, then
 * selects a platform and device from the optional arguments and runs the package, exiting with 0
 * only when RunApplication returns an empty string.
 */
using System;
using Phone40Library;

namespace PhoneHost
{
    /// <summary>
    /// The native host's part: lists the platforms and devices, picks one and runs a package on it.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("PhoneHost productguid xapfile [platform [device]]");
                return 1;
            }
            var phone = new PhoneInterface();
            phone.SetLocale(1033);
            for (int i = 0; i < phone.GetPlatformCount(); i++)
            {
                string platform = phone.GetPlatform(i);
                Console.WriteLine(platform);
                // Device counts and names are read after selecting each platform, because those
                // calls take no platform argument.
                phone.SetPlatform(platform);
                for (int j = 0; j < phone.GetDeviceCount(); j++)
                    Console.WriteLine("  " + phone.GetDevice(j));
            }
            phone.SetPlatform(args.Length > 2 ? args[2] : "");
            phone.SetDevice(args.Length > 3 ? args[3] : "");
            string result = phone.RunApplication(args[0], args[1], "");
            Console.WriteLine(result == "" ? "Started" : result);
            return result == "" ? 0 : 1;
        }
    }
}

// Stand-in for the Jallavik Windows Service (JallavikWindowsServices30). It does no syncing; its
// .config holds the service's jallavik.serviceModel section, which the SecurityConfigurator edits.
//   mono JallavikWindowsService.exe install   registers the service: its ImagePath in the registry
using System;
using System.Reflection;
using Microsoft.Win32;

namespace JallavikWindowsService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "install")
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30"))
                {
                    key.SetValue("ImagePath", Assembly.GetExecutingAssembly().Location);
                }
                Console.WriteLine("JallavikWindowsServices30 registered: " + Assembly.GetExecutingAssembly().Location);
            }
        }
    }
}

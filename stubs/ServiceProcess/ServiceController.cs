// Stand-in for the Windows service control manager, as System.ServiceProcess's ServiceController
// shows it (Mono's own ServiceController is not implemented on Linux). A service is known when it
// is registered under HKLM\SYSTEM\CurrentControlSet\Services\<name> with an ImagePath. None runs
// as a service here: its status is Stopped, and Start runs its executable once.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        public string MachineName { get; set; }

        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get
            {
                ImagePath();
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            Process.Start(new ProcessStartInfo(ImagePath()) { UseShellExecute = false });
        }

        public void Stop()
        {
            throw new InvalidOperationException("Cannot stop " + ServiceName + " service on computer '" + MachineName + "': it is not running.");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (desiredStatus != Status)
            {
                throw new System.TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        public void Dispose()
        {
        }

        private string ImagePath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName))
            {
                string imagePath = key == null ? null : (string)key.GetValue("ImagePath");
                if (imagePath == null)
                {
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");
                }
                return imagePath;
            }
        }
    }
}

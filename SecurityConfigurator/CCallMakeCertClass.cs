using System.Diagnostics;

namespace SecurityConfigHelp
{
    /// <summary>
    /// Runs the certificate tools: the tool asks for the private key password, which is handed to
    /// it on its standard input.
    /// </summary>
    public class CCallMakeCertClass
    {
        /// <summary>
        /// Makes a certificate and its password-protected private key file.
        /// </summary>
        public void MakeCertificate(string executablePath, string arguments, int timeout, string password)
        {
            Run(executablePath, arguments, timeout, password);
        }

        /// <summary>
        /// Makes the .pfx from a certificate and its private key file.
        /// </summary>
        public void MakePrivateCertificate(string executablePath, string arguments, int timeout, string password)
        {
            Run(executablePath, arguments, timeout, password);
        }

        /// <summary>
        /// Waits at most timeout milliseconds for the tool to end.
        /// </summary>
        private void Run(string executablePath, string arguments, int timeout, string password)
        {
            ProcessStartInfo info = new ProcessStartInfo(executablePath, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                process.StandardInput.WriteLine(password);
                process.StandardInput.Close();
                process.WaitForExit(timeout);
            }
        }
    }
}

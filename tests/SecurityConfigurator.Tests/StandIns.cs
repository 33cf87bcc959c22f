using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SecurityConfigurator.Tests
{
    /// <summary>
    /// A run folder holding copies of the stand-in sites, IIS metabase and service; the service
    /// registered in the tests' own Mono registry; the SQL Server stand-in on a free port. The
    /// current folder is the run folder until Dispose, as when the program runs.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\JallavikWindowsServices30";
        public static readonly string Repo = FindRepo();
        public static readonly string ProgramDir = Path.GetDirectoryName(Application.ExecutablePath);
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort();
        public readonly int AssetPort = FreePort();
        private readonly Process sql;
        private Process assetService;
        private readonly string previousDir = Environment.CurrentDirectory;

        static StandIns()
        {
            // This runs before any registry access, so every Registry call in the tests uses a
            // per-process store.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "sc-registry-" + Process.GetCurrentProcess().Id));
        }

        public StandIns()
        {
            Copy(Path.Combine(Repo, "stubs", "sites"), Path.Combine(Dir, "sites"));
            // The metabase goes into the run folder, where IIS_METABASE points.
            File.Move(Path.Combine(Dir, "sites", "MetaBase.xml"), Path.Combine(Dir, "MetaBase.xml"));
            Directory.CreateDirectory(ServiceDir);
            foreach (string file in Directory.GetFiles(Path.Combine(Repo, "stubs", "JallavikWindowsService", "bin", "Debug", "net48"), "JallavikWindowsService.exe*"))
            {
                File.Copy(file, Path.Combine(ServiceDir, Path.GetFileName(file)));
            }
            foreach (string webConfig in Directory.GetFiles(Path.Combine(Dir, "sites"), "web.config", SearchOption.AllDirectories))
            {
                // Only the exact fixed addresses are rewritten, so any other spelling keeps the
                // old port.
                File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("127.0.0.1,14330;", "127.0.0.1," + Port + ";").Replace("127.0.0.1:14380/", "127.0.0.1:" + AssetPort + "/"));
            }
            // Removes a key left by an earlier run; false means no error if it is absent.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            Registry.LocalMachine.CreateSubKey(ServiceKey).SetValue("ImagePath", ServiceExe);
            Environment.SetEnvironmentVariable("IIS_METABASE", Path.Combine(Dir, "MetaBase.xml"));
            Environment.CurrentDirectory = Dir;
            sql = Mono(Path.Combine(Repo, "stubs", "SqlServer", "bin", "Debug", "net48", "SqlServerStandIn.exe") + " " + Port + " cmsuser Secret1");
            sql.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Starts the asset management service of the site cms3.
        /// </summary>
        public void StartAssetService()
        {
            assetService = Mono(Path.Combine(Repo, "stubs", "AssetManagement", "bin", "Debug", "net48", "AssetManagementStandIn.exe") + " " + AssetPort + " \"" + Path.Combine(Dir, "sites", "cms3") + "\"");
            assetService.StandardOutput.ReadLine();
        }

        public string ServiceDir
        {
            get { return Path.Combine(Dir, "service"); }
        }

        public string ServiceExe
        {
            get { return Path.Combine(ServiceDir, "JallavikWindowsService.exe"); }
        }

        public static Process Mono(string arguments)
        {
            return Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        /// <summary>
        /// The form as the program opens it: shown, so its Load has run.
        /// </summary>
        public static SecurityConfigurator OpenForm()
        {
            SecurityConfigurator form = new SecurityConfigurator();
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs the action while answering each message box it shows, in turn, with the button
        /// named; "OK" once the answers run out. Returns the captions of the boxes shown.
        /// </summary>
        public static List<string> Answering(Action action, params string[] answers)
        {
            return Answer(action, box => box.Text, answers);
        }

        /// <summary>
        /// Runs the action while answering each message box it shows with OK. Returns the
        /// messages of the boxes shown.
        /// </summary>
        public static List<string> Showing(Action action)
        {
            // The caption is the form's Text, but the message is only held in the private field
            // msgbox_text. If that field is missing, this throws.
            return Answer(action, box => (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
        }

        static List<string> Answer(Action action, Func<Form, string> read, params string[] answers)
        {
            var shown = new List<string>();
            var pending = new Queue<string>(answers);
            var answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread, so it runs inside the modal loop of
            // each message box the action shows.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // ToList takes a snapshot, since clicking a button closes the box and changes
                // OpenForms. The answered set keeps a box that is still open at the next tick from
                // being answered twice.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && !answered.Contains(f)).ToList())
                {
                    answered.Add(box);
                    shown.Add(read(box));
                    string answer = pending.Count > 0 ? pending.Dequeue() : "OK";
                    // Ampersands are mnemonic markers. First throws if the box has no button with
                    // that text.
                    box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            return shown;
        }

        /// <summary>
        /// Runs the action under the culture named, on this thread.
        /// </summary>
        public static void InCulture(string name, Action action)
        {
            CultureInfo previous = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            // Searches nested controls. It throws if no control has the name.
            return (T)form.Controls.Find(name, true)[0];
        }

        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            // The parent is created but not the target, so cp -r creates the target itself instead
            // of nesting the source inside it.
            Process.Start("cp", "-r \"" + from + "\" \"" + to + "\"").WaitForExit();
        }

        public void Dispose()
        {
            // assetService is null unless StartAssetService ran.
            foreach (Process standIn in new[] { sql, assetService }.Where(p => p != null))
            {
                standIn.Kill();
                standIn.WaitForExit();
            }
            // The current folder is restored before the run folder is deleted.
            Environment.CurrentDirectory = previousDir;
            Directory.Delete(Dir, true);
            // Certificate files in the program folder are removed so the next test starts without
            // them.
            foreach (string file in new[] { "*.cer", "*.pvk", "*.pfx" }.SelectMany(p => Directory.GetFiles(ProgramDir, p)))
            {
                File.Delete(file);
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Security.sln")))
            {
                // Climbs one folder per pass. Without Security.sln, the climb ends in null and
                // Path.Combine throws.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}

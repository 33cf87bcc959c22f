/*
 * Keeps the configuration form to a single running instance and then starts it. Main finds its own
 * process among all running ones to learn its name, then counts the processes sharing that name.
 * If there is more than one, it passes each one's main window handle to ShowWindowAsync and exits
 * with code 0 before any form is built. Otherwise it builds the SecurityConfigurator form, opens
 * its log file and runs the message loop. NativeMethod gathers user32 declarations, structs and
 * constants; ShowWindowAsync is the only one Main calls.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

namespace SecurityConfigurator
{
	static class Program
	{
		static bool foundOne = false;
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			//step 1 identify process that is currently running
			//step 2 check if multiple instances of process
			//step 3 if more that one instances bring the parent class to foucs
			//step 4 close the application otherwise load the configurator.

			// get process id
			int procId = Process.GetCurrentProcess().Id;
			// The full process list is scanned only to find this process again, so that its
			// ProcessName can be read in the loop below.
			Process[] allProcesses = Process.GetProcesses();
			foreach (Process proc in allProcesses)
			{
				// Once this process has been found the loop always breaks, so at most one name
				// lookup happens.
				if (proc.Id == procId)
				{
					// get the file name
					string fileName = proc.ProcessName;
					// ProcessName has no path or ".exe" extension, so any process with the same
					// executable name counts, and the result includes this process itself.
					Process[] procs = Process.GetProcessesByName(fileName);
					// A count of 1 is this process alone; 2 or more means another copy is already
					// running.
					if (procs.Length > 1)
					{
						// set focus to the existing form
						foreach (Process parent in procs)
						{
							foundOne = true;
							// The loop also covers this process, which has no window yet, so its
							// MainWindowHandle is IntPtr.Zero.
							IntPtr hWnd = parent.MainWindowHandle;
							NativeMethod.ShowWindowAsync(hWnd, 9);
						}

						// Exiting here means this copy never builds the form and never opens a log
						// file.
						Environment.Exit(0);
					}
					break;
				}
			}
			{
				// InitializeWriter must run before Application.Run so that Console output written
				// by the form's code reaches the log file.
				SecurityConfigurator sc = new SecurityConfigurator();
				sc.InitializeWriter();
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(sc);
			}
		}
	}


	internal class NativeMethod
	{

		#region API Constants
		public const int WM_SIZE = 0x0005;
		public const int WM_ACTIVATE = 0x0006;
		public const int WA_ACTIVE = 1;
		public const int WA_INACTIVE = 0;
		public const int WM_MOVE = 0x0003;
		public const int WM_SETFOCUS = 0x0007;
		public const int WM_KILLFOCUS = 0x0008;
		public const int WM_ERASEBKGND = 0x0014;
		public const int WM_MOUSEWHEEL = 0x0020A;
		public const int WM_SHOWWINDOW = 0x00000018;
		public const int HSHELL_GETMINRECT = (5);
		#endregion
		/// <summary>
		/// Static and therefore shared across the process; it starts as IntPtr.Zero.
		/// </summary>
		public static System.IntPtr m_hWnd = System.IntPtr.Zero;

		/// <summary>
		/// Callback of EnumChildWindows: return true to go on to the next child window.
		/// </summary>
		public delegate bool CallBackPtr(System.IntPtr hWnd, System.Int32 lParam);

		/// <summary>
		/// A C# struct is laid out sequentially by default, so these four 32-bit fields match the
		/// Win32 RECT layout in this order.
		/// </summary>
		public struct RECT
		{
			public System.Int32 Left;
			public System.Int32 Top;
			public System.Int32 Right;
			public System.Int32 Bottom;
		}

		/// <summary>
		/// Holds a window handle followed by a RECT, in the same field order as the native struct.
		/// </summary>
		public struct SHELLHOOKINFO
		{
			public System.IntPtr hWnd;
			public RECT rc;
		}

		public const int LVM_FIRST = 0x1000;
		/// <summary>
		/// The list-view messages are offsets from LVM_FIRST: 0x1000 + 4 gives 0x1004, and 0x1000 +
		/// 44 gives 0x102C.
		/// </summary>
		public const int LVM_GETITEMCOUNT = LVM_FIRST + 4;
		public const int LVM_GETITEMSTATE = LVM_FIRST + 44;

		/// <summary>
		/// SetLastError = true lets callers read the failure code through Marshal.GetLastWin32Error
		/// after a call returns false or zero.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr GetForegroundWindow();

	

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// The RECT is passed by reference as the message's lParam so the receiving window can fill
		/// it, and lpdwResult receives the message's own result.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern System.IntPtr SendMessageTimeout(
			System.IntPtr hWnd,
			System.UInt32 Msg,
			System.UInt32 wParam,
			ref RECT rect,
			SendMessageTimeoutFlags fuFlags,
			System.UInt32 uTimeout,
			out System.UInt32 lpdwResult);

		/// <summary>
		/// Flags allows values to be combined with OR; for example, SMTO_BLOCK | SMTO_ABORTIFHUNG
		/// is 0x3.
		/// </summary>
		[System.Flags()]
		public enum SendMessageTimeoutFlags : uint
		{
			SMTO_NORMAL = 0x0,
			SMTO_BLOCK = 0x1,
			SMTO_ABORTIFHUNG = 0x2,
			SMTO_NOTIMEOUTIFNOTHUNG = 0x8
		}

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern int RegisterWindowMessage(string msg);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool DeregisterShellHookWindow(IntPtr hWnd);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool RegisterShellHookWindow(IntPtr hWnd);

		/// <summary>
		/// The caller's StringBuilder must have a capacity of at least cchMax characters, because
		/// the native call writes up to that many characters into it.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern int GetClipboardFormatName(int format, StringBuilder lpString, int cchMax);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool OpenClipboard(IntPtr hWndNewOwner);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool CloseClipboard();

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern int GetClipboardSequenceNumber(); // shouldn't be subject to interleaving

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool ShowScrollBar(System.IntPtr hWnd, int scrollbar, int showflag);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool IsIconic(System.IntPtr hWnd);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool IsZoomed(System.IntPtr hWnd);

		/// <summary>
		/// The callback is invoked synchronously for each child window, and enumeration stops as
		/// soon as it returns false.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern int EnumChildWindows(System.IntPtr window, CallBackPtr callBackPtr, System.Int32 lParam);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern System.IntPtr WindowFromPoint(
			System.Drawing.Point Point);

		/// <summary>
		/// ShowWindowAsync posts the request to the window's own thread rather than waiting for it,
		/// so a busy window in another process cannot block this caller.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool ShowWindowAsync(System.IntPtr hWnd, int nCmdShow);
	}
}

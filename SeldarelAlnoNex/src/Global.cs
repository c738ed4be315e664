/*
 * Holds the application-wide static state of a Windows Forms program. It stores options in a
 * per-user registry key, writes debug output, drives the serial radio device `TTP`, and converts
 * raw device words, packed dates and temperatures. `StaticsInit` must run first, because it
 * creates the timer, the queue, the lock and the lists that every later call uses. `InitCulture`
 * or `InitAlnoNex` sets `mProgramSubKey`, which names the registry key and the debug file.
 * `InitAlnoNex` then binds the main form, switches on debug mode, starts the message queue worker
 * and the `TTP` listener, and restores the window. Incoming `TTP` messages are queued by
 * `ttp_MessageReceived` and handed one at a time to the parse callback on the worker thread;
 * setting `Break` ends that loop and saves the window state.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Seldarel.AlnoNex
{
	/// <summary>
	/// Every member is static, so all forms and threads share one copy of this state. Fields
	/// touched by both the UI thread and the worker thread are the queue, `StopMessages` and
	/// `mBreak`.
	/// </summary>
	public static class Global
	{
		#region Message queue
		/// <summary>
		/// Created only when `InitAlnoNex` gets a parse callback; it stays null otherwise, which
		/// the `Break` setter checks before joining it.
		/// </summary>
		private static Thread MessageQueueThread;
		/// <summary>
		/// Starts at `DateTime.MinValue`, so the first queue-size warning is never held back by the
		/// 15-second limit in `ttp_MessageReceived`.
		/// </summary>
		private static DateTime lastMessagequeueWarning;
		/// <summary>
		/// Filled by `ttp_MessageReceived` on the receiving thread and emptied by
		/// `MessageQueue_Worker`; every `Enqueue` and `Dequeue` is done under
		/// `MessageQueue_locker`.
		/// </summary>
		private static Queue<MessageReceived_EventArgs> messageQueue;
		private static object MessageQueue_locker;
		/// <summary>
		/// While true, the worker waits in 250 ms steps before taking the next message, so queued
		/// messages are held rather than dropped.
		/// </summary>
		public static bool StopMessages = false;
		private static parseProtokol_delegate mParseProtokolCallback;

		/// <summary>
		/// Also serves as the run-once flag of `StaticsInit`: a non-null timer means the statics
		/// are already set up.
		/// </summary>
		private static System.Windows.Forms.Timer timer_exitAppl;
        #endregion

        #region Registry: last selected option

        public const string LAST_SELECTED_SIZE = "LAST_SELECTED_SIZE";
		public const string LAST_SELECTED_XPOS = "LAST_SELECTED_XPOS";
		public const string LAST_SELECTED_YPOS = "LAST_SELECTED_YPOS";
		public const string LAST_SELECTED_DATABASE = "LAST_SELECTED_DATABASE";
		public const string FIRMWARE_PATH = "FirmarePath";
		public const string LAST_SELECTED_FTP_USER = "LAST_SELECTED_FTP_USER";
		public const string LAST_SELECTED_FTP_PASSWORD = "LAST_SELECTED_FTP_PASSWORD";
		public const string LAST_SELECTED_WIEDERHOLUNGSVERSUCHE = "LAST_SELECTED_WIEDERHOLUNGSVERSUCHE";
		public const string LAST_SELECTED_STARTDATE = "LAST_SELECTED_STARTDATE";
		public const string LAST_SELECTED_EXPORT_PATH = "LAST_SELECTED_EXPORT_PATH";
		public const string LAST_SELECTED_GRAD = "LAST_SELECTED_GRAD";
		public const string LAST_SELECTED_CULTURE = "LAST_SELECTED_CULTURE";
		/// <summary>
		/// The value holds a `&lt;modulgroup&gt;` token, so as written it is a template for a key
		/// name, not a finished one.
		/// </summary>
		public const string LAST_SELECTED_MODULGROUP_FILTER = "LAST_SELECTED_MODULGROUP_<modulgroup>_FILTER";
		public const string LAST_SELECTED_COMPARE_ZOOM = "LAST_SELECTED_COMPARE_ZOOM";
		#endregion
		/// <summary>
		/// `Crypt` and `Decrypt` both derive their key from this value, so changing it leaves every
		/// string encrypted earlier undecryptable.
		/// </summary>
		private const string CryptPassword = "<crypt-password>";

		public const byte MAXLEN_MODULBEZEICHNUNG = 25;

		#region globale Variablen
		/// <summary>
		/// Set from the `-DEBUG` command-line switch in `CheckDebugMode`; while false, every
		/// `debug` overload writes nothing at all.
		/// </summary>
		public static bool Debug_Mode = false;
		private static string DebugFileName;
		private static string DebugFilePathName;
		private static string TTRFilePathName;
		private static TextBox mTextBox_debug;
		/// <summary>
		/// Null while TTR recording is off; `TTR_Mitschnitt` reports recording as on exactly when
		/// this writer exists.
		/// </summary>
		private static StreamWriter TTRlog = null;
		private static bool ttrTelegramOutput = false;

		public static Class_TTP TTP;
		/// <summary>
		/// Radio channel passed to `SetChannelRF` when a device attaches. It is 7 by default, 1
		/// under en-US, or the number after "CHANNEL" on the command line.
		/// </summary>
		public static byte Funkkanal;
		private static TTP_Listener ttpStatus;
		private static ToolStripStatusLabel mToolStripStatusLabel_TTPstatus;
		public static string[] CULTURE_STRING;

		private static RestartForm mRestart;
		public static ActionList actionList;
		private static Form_Main mForm_Main = null;
		private static bool mBreak = false;
		private static bool mFahrenheit = false;

		/// <summary>
		/// Liste mit Zeichen, welche nicht in Namen für Module, AlnoNex, Gruppen, Funksensoren, Netzwerkgeräten, Durchfluss- und Klimasensor enthalten sein dürfen
		/// </summary>
		public static List<char> NameExclusionList;

		/// <summary>
		/// TextBoxen, in welchen keine NameExclusionList-Zeichen gefunden wurden, sind hier bekannt und werden vom Event-Handling ausgeschlossen, um Rekursion zu vermeiden
		/// </summary>
		private static List<TextBox> preventTextBoxClearNameList;
		#endregion

		#region Graphics
		#region Cursorposition

		/// <summary>
		/// Sequential layout lets `GetCursorPos` fill the two ints in place, as the Win32 `POINT`
		/// structure expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT

		{
			public int X;
			public int Y;

			/// <summary>
			/// Lets `MousePos` return the native struct directly as a `System.Drawing.Point`.
			/// </summary>
			public static implicit operator Point(POINT point)
			{
				return new Point(point.X, point.Y);
			}
		}

		[DllImport("user32.dll")]
		public static extern bool GetCursorPos(out POINT lpPoint);
		#endregion
		#endregion

		#region Directories
		public static string MyDocuments;
		public static string Desktop;
		#endregion

		public static Form_Repeater form_repeater;

		#region Function definitions
		/// <summary>
		/// Call this before anything else in the class. Later calls return true at once and leave
		/// the state untouched.
		/// </summary>
		public static bool StaticsInit()
		{
			//	this method initializes all Gobal static variables and runs only once at static initialization

			#region add further static variables here
			try
			{
				// `timer_exitAppl` is assigned first in the block, so once it exists the rest of
				// this method has already run.
				if (timer_exitAppl != null)
					return true;

				timer_exitAppl = new System.Windows.Forms.Timer();
				MyDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\AlnoNex";
				Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

				Debug_Mode = false;
				DebugFileName = "AlnoNex<ProgramSubKey>Debug.txt";
				DebugFilePathName = MyDocuments + "\\" + DebugFileName;
				TTRFilePathName = MyDocuments + "\\TTR.txt";
				ttrTelegramOutput = false;

				MessageQueue_locker = new object();
				StopMessages = false;
				lastMessagequeueWarning = DateTime.MinValue;
				messageQueue = new Queue<MessageReceived_EventArgs>(20);

				Funkkanal = 7;

				CULTURE_STRING = new string[] { language.CultureAutoDetect, language.Deutsch, language.Englisch, language.Franzoesisch, language.Polnisch };
				mRestart = RestartForm.None;
				mBreak = false;
				mFahrenheit = false;
				// By default only the apostrophe is excluded from names; `ClearName` and
				// `IsNameChar` read this list.
				NameExclusionList = new List<char>() { '\'' };
				preventTextBoxClearNameList = new List<TextBox>();

				form_repeater = new Form_Repeater();

			}
			catch (Exception e)
			{
				// Any failure here shows the exception text and closes the program through the
				// exit timer instead of going on with half-built state.
				MessageBox.Show("Please report a screenshot of this message to Seldarel." + Environment.NewLine + e.ToString(), "Initialization error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				EndApplication();
				return false;
			}
			#endregion

			return true;
		}

		//	this method fills parameters of the global class with variables from the invoking application
		public static void InitAlnoNex(Form_Main ProgramMainForm, parseProtokol_delegate ParseProtokolCallback, TextBox DebugOutput, ToolStripStatusLabel TTPstatus)
		{
			// Clears a stop request left over from an earlier run, so the message worker loop can
			// start again.
			mBreak = false;
			mForm_Main = ProgramMainForm;
			// The window title with "AlnoNex " removed picks the registry subkey and the debug
			// file name, so it must be set before any registry access or CheckDebugMode.
			mProgramSubKey = ProgramMainForm.Text.Replace("AlnoNex ", "");
			mParseProtokolCallback = ParseProtokolCallback;
			mTextBox_debug = DebugOutput;
			mToolStripStatusLabel_TTPstatus = TTPstatus;


			#region ordnerstruktur
			// The folder has to exist before `CheckDebugMode`, which lists its files and may open
			// a trace file inside it.
			try
			{
				if (!Directory.Exists(MyDocuments))
					Directory.CreateDirectory(MyDocuments);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
				EndApplication();
				return;
			}
			#endregion

			CheckDebugMode();

			CheckDemoVersion();

            // With a null callback the program runs without a queue worker and without a device;
            // `TTP` then stays null.
            if (ParseProtokolCallback != null)
            {
                StartMessageQueueThread();
                InitTTP();
            }


            // `InitForm` uses the registry key named by `mProgramSubKey`, which is set above; the
            // action list is created after the window is restored.
            InitForm();
			actionList = new ActionList(actionChangeCallback);

			// The option is stored as `bool.ToString()`, so only the exact text "True" turns
			// Fahrenheit on; an empty or missing value leaves Celsius.
			mFahrenheit = registryGetOption(LAST_SELECTED_GRAD) == true.ToString();
		}

		public static void CheckDemoVersion()
		{
			
		}

		#region Registry management
		/// <summary>
		/// Convenience overload that writes `key` as a value directly under the root key.
		/// </summary>
		public static bool registrySetOption(string key, string value, string[] RootPath = null)
		{
			return registrySetOption(new string[] { key }, value, RootPath);
		}

		/// <summary>
		/// Every element of `Path` but the last is a subkey, created if missing; the last element
		/// is the value name. For example, { "ColumnDividerWidth", "colA" } writes value "colA"
		/// under subkey ColumnDividerWidth. An empty `Path` or `RootPath` returns false.
		/// </summary>
		public static bool registrySetOption(string[] Path, string value, string[] RootPath = null)
		{
			if (Path.Length < 1)
				return false;

			try
			{
				RegistryKey regKey = null;

				// Default root is HKCU\Software\Seldarel\AlnoNex<subkey>; CreateSubKey creates
				// missing levels. Any exception makes the method return false.
				if (RootPath == null)
					regKey = Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("Seldarel").CreateSubKey("AlnoNex" + mProgramSubKey);
				else
				{
					if (RootPath.Length < 1)
						return false;

					// With an explicit root, the keys are opened writable but never created. A
					// missing level gives null, and the next call on it throws; the catch turns
					// that into false.
					regKey = Registry.CurrentUser.OpenSubKey(RootPath[0], true);

					for (int i = 1; i < RootPath.Length; i++)
						regKey = regKey.OpenSubKey(RootPath[i], true);
				}

				for (int i = 0; i < Path.Length - 1; i++)
					regKey = regKey.CreateSubKey(Path[i]);

				regKey.SetValue(Path[Path.Length - 1], value, RegistryValueKind.String);
				return true;
			}
			catch { }

			return false;
		}

		public static string registryGetOption(string key, string[] RootPath = null)
		{
			return registryGetOption(new string[] { key }, RootPath);
		}

		/// <summary>
		/// Mirrors the setter's path layout. Any failure, such as a missing key or value, gives ""
		/// instead of an exception, so callers test for "" to mean "not stored".
		/// </summary>
		public static string registryGetOption(string[] Path, string[] RootPath = null)
		{
			if (Path.Length < 1)
				return "";

			string result = "";

			try
			{
				RegistryKey regKey = null;

				if (RootPath == null)
					regKey = Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Seldarel").OpenSubKey("AlnoNex" + mProgramSubKey);
				else
				{
					if (RootPath.Length < 1)
						return "";

					regKey = Registry.CurrentUser.OpenSubKey(RootPath[0]);

					for (int i = 1; i < RootPath.Length; i++)
						regKey = regKey.OpenSubKey(RootPath[i]);
				}

				for (int i = 0; i < Path.Length - 1; i++)
					regKey = regKey.OpenSubKey(Path[i]);

				result = regKey.GetValue(Path[Path.Length - 1], "").ToString();
			}
			catch { }

			return result;
		}
		#endregion

		/// <summary>
		/// Runs on the UI thread, as Windows Forms timers do. Closing the main form lets its normal
		/// closing code run; `Application.Exit` is used only when no main form is bound yet.
		/// </summary>
		private static void timer_exitAppl_Tick(object sender, EventArgs e)
		{
			timer_exitAppl.Stop();

			if (mForm_Main == null)
			{
				Application.Exit();
				return;
			}

			mForm_Main.Close();
		}

		/// <summary>
		/// The close is postponed by 250 ms through the timer. An interval of 250 marks that the
		/// Tick handler is already attached, so repeated calls do not add it twice.
		/// </summary>
		public static void EndApplication()
		{
			if (timer_exitAppl.Interval != 250)
			{
				timer_exitAppl.Interval = 250;
				timer_exitAppl.Tick += new EventHandler(timer_exitAppl_Tick);
			}

			timer_exitAppl.Enabled = true;
		}

		#region Multithreading

		private static void StartMessageQueueThread()
		{
			MessageQueueThread = new System.Threading.Thread(new System.Threading.ThreadStart(MessageQueue_Worker));
			MessageQueueThread.Name = "MessageQueueThread";
			MessageQueueThread.Start();
		}

		/// <summary>
		/// Waits for a pulse from `ttp_MessageReceived` or for 500 ms, whichever comes first, then
		/// drains the queue. The timeout makes sure `mBreak` is checked regularly even when no
		/// message arrives.
		/// </summary>
		private static void MessageQueue_Worker()
		{
			try
			{
				while (!mBreak)
				{
					lock (MessageQueue_locker)
					{
						System.Threading.Monitor.Wait(MessageQueue_locker, 500);
					}

					while (!mBreak && messageQueue.Count > 0)
					{
						// Pauses while `StopMessages` is set; a stop request through `Break` still
						// ends the wait.
						while (StopMessages && !mBreak)
							System.Threading.Thread.Sleep(250);


						MessageReceived_EventArgs message;
						lock (MessageQueue_locker)
							message = messageQueue.Dequeue();

						// An exception from the parse callback is logged and the loop moves on to
						// the next message, so one bad message does not end the worker.
						try
						{
							if (!mBreak)
							{
								mParseProtokolCallback.Invoke(message);
							}
						}
						catch (Exception e)
						{
							debug(e);
						}
					}
				}
			}
			catch (Exception e)
			{
				debug(e);
			}
		}

		public static int MessagequeueCount { get { return messageQueue.Count; } }

		/// <summary>
		/// Event handler that the `TTP` receive event is hooked to. It only queues the message and
		/// wakes the worker, so the parsing runs on the worker thread, not on the thread that
		/// raised the event.
		/// </summary>
		public static void ttp_MessageReceived(object sender, MessageReceived_EventArgs e)
		{
			#region warn if queue to big
			// Once more than 10 messages are waiting, a warning is logged at most every 15
			// seconds. The count it reports includes the message being added.
			if (messageQueue.Count > 10)
			{
				TimeSpan timeSinceLastWarning = DateTime.Now - lastMessagequeueWarning;

				if (timeSinceLastWarning.TotalSeconds > 15)
				{
					debug(DebugMode.Debug, "Warning: Message queue has " + (messageQueue.Count + 1).ToString() + " items");
					lastMessagequeueWarning = DateTime.Now;
				}
			}
			#endregion


			lock (MessageQueue_locker)
			{
				messageQueue.Enqueue(e);
				System.Threading.Monitor.Pulse(MessageQueue_locker);
			}
		}
		#endregion

		#region debugging
		/// <summary>
		/// Setting `Break` to true is the shutdown sequence. It logs the close, stops TTR
		/// recording, sets the device LED to `FREE` and closes the port, gives the worker 50 ms to
		/// end, and then stores the window position and size for `InitForm`.
		/// </summary>
		public static bool Break
		{
			get { return mBreak; }
			set
			{
				mBreak = value;
				
				if (mBreak)
				{
					try
					{
						debug(DebugMode.Debug, "------------------------------ AlnoNex " + mProgramSubKey + " closing ------------------------------");

						TTR_Mitschnitt = false;

						if (TTP != null)
						{
							TTP.SetLED(Seldarel.AlnoNex.Class_TTP.LEDSTATE.FREE, 15000);
							TTP.PortClose(false);
						}

						if (MessageQueueThread != null)
							MessageQueueThread.Join(50);

						if (mForm_Main != null)
						{
							registrySetOption(LAST_SELECTED_XPOS, mForm_Main.Location.X.ToString());
							registrySetOption(LAST_SELECTED_YPOS, mForm_Main.Location.Y.ToString());
							// `Size.ToString()` stores text like "{Width=800, Height=600}";
							// `InitForm` parses exactly that layout.
							registrySetOption(LAST_SELECTED_SIZE, mForm_Main.Size.ToString());
						}
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message);
					}
				}
			}
		}

		public static RestartForm Restart
		{
			get { return mRestart; }
			set { mRestart = value; }
		}

		private static void InitForm()
		{
			#region ermittle letzten MainForm-Zustand
			string size = registryGetOption(LAST_SELECTED_SIZE);

			if (size != "")
			{
				int x, y;
				// "{Width=" and "Height=" are both 7 characters long, so with "{Width=800,
				// Height=600}" the first substring is "800" and the second is "600". Any other
				// layout fails `TryParse` and keeps the current size.
				if (int.TryParse(size.Substring(7, size.IndexOf(',') - 7), out x) && int.TryParse(size.Substring(size.IndexOf("Height") + 7, size.IndexOf("}") - size.IndexOf("Height") - 7), out y))
					mForm_Main.Size = new System.Drawing.Size(x, y);
			}

			string pos = registryGetOption(LAST_SELECTED_XPOS);
			int xPos;

			// A stored coordinate is used only if it lies in 0..999; any other value keeps the
			// form's default position.
			if (pos != "" && int.TryParse(pos, out xPos) && xPos >= 0 && xPos < 1000)
				mForm_Main.Left = xPos;

			pos = registryGetOption(LAST_SELECTED_YPOS);
			int yPos;
			if (pos != "" && int.TryParse(pos, out yPos) && yPos >= 0 && yPos < 1000)
				mForm_Main.Top = yPos;
			#endregion
		}

		/// <summary>
		/// Called by `ActionList` whenever its current action changes. From a worker thread it
		/// re-posts itself to the UI thread through `BeginInvoke`; on the UI thread it shows the
		/// newest action and resets the cursor when none is left.
		/// </summary>
		private static void actionChangeCallback(object sender, EventArgs e)
		{
			StatusStrip statusStrip_main = mForm_Main.statusStrip_main;
			ToolStripStatusLabel toolStripStatusLabel_action = mForm_Main.toolStripStatusLabel_action;

			if (statusStrip_main.InvokeRequired)
			{
				try
				{
					statusStrip_main.BeginInvoke(new actionChangeCallback_delegate(actionChangeCallback), sender, e);
				}
				catch (Exception ee)
				{
					debug(ee);
				}
			}
			else
			{
				toolStripStatusLabel_action.Text = ((ActionList)sender).Action;

				if (toolStripStatusLabel_action.Text == "")
					mForm_Main.Cursor = Cursors.Default;

				// Lets the status label repaint at once, even when the caller keeps the UI thread
				// busy afterwards.
				Application.DoEvents();
			}
		}

		public static void setProgressBar(double value)
		{
			// `Math.Round` rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
			setProgressBar((int)Math.Round(value));
		}

		/// <summary>
		/// Safe to call from any thread, as it marshals itself to the status strip's thread. A
		/// value outside the bar's Minimum..Maximum throws inside the setter; it is logged and the
		/// bar keeps its old value.
		/// </summary>
		public static void setProgressBar(int value)
		{
			StatusStrip statusStrip = mForm_Main.statusStrip_main;
			ToolStripProgressBar progressBar_main = mForm_Main.progressBar_main;

			if (statusStrip.InvokeRequired)
			{
				try
				{
					statusStrip.BeginInvoke(new setProgressBar_delegate(setProgressBar), value);
				}
				catch (Exception e)
				{
					debug(e);
				}
			}
			else
			{
				try
				{
					progressBar_main.Value = value;
				}
				catch (Exception e)
				{
					debug(e);
				}
			}
		}

		/// <summary>
		/// Without a message the failure text is the body and the caption is empty; with a message,
		/// the failure text becomes the caption instead.
		/// </summary>
		public static DialogResult MessageBoxactionFailed(string message = "")
		{
			if (message == "")
				return MessageBox.Show(language.Form_LogIt_Aktion_fehlgeschlagen, "", MessageBoxButtons.OK, MessageBoxIcon.Hand);

			return MessageBox.Show(message, language.Form_LogIt_Aktion_fehlgeschlagen, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		public static Cursor Cursor
		{
			set { mForm_Main.Cursor = value; }
		}

		#region Restore Column Divider Width
		internal static void RestoreColumnDividerWidth(DataGridView dataGridView)
		{
			foreach (DataGridViewColumn column in dataGridView.Columns)
			{
				string widthString = registryGetOption(new string[] { "ColumnDividerWidth", column.Name });
				int width;
				if (widthString != "" && int.TryParse(widthString, out width))
					column.Width = width;
			}
		}
		#endregion

		/// <summary>
		/// The caller is not blocked. With a main form, the box is posted to the form's UI thread
		/// and owned by it; without one, it blocks only the new thread.
		/// </summary>
		public static void ShowNonBlockingMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			new Thread(() => MyMessageBox(text, caption, buttons, icon)).Start();
		}

		private static void MyMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			if (Form_Main == null)
				MessageBox.Show(text, caption, buttons, icon);
			else if (Form_Main.InvokeRequired)
				Form_Main.BeginInvoke(new MethodInvoker(() => { MessageBox.Show(Form_Main, text, caption, buttons, icon); }));
			else
				MessageBox.Show(Form_Main, text, caption, buttons, icon);
		}
		#endregion

		#region conversion
		/// <summary>
		/// Reads four bytes little-endian by shifting in from the highest address down. Bytes 01 02
		/// 03 04 give 0x04030201.
		/// </summary>
		public static UInt32 uInt32(byte[] data, int pos)
		{
			UInt32 result = 0;
			for (int i = 3; i >= 0; i--)
			{
				result <<= 8;
				result += data[pos + i];
			}
			return result;
		}

		/// <summary>
		/// Reads a little-endian two's-complement value. For bytes FE FF the high bit is set, so
		/// the result is -((0 * 256 + 1) + 1) = -2.
		/// </summary>
		public static Int16 int16(byte[] data, int pos)
		{
			if ((data[pos + 1] & 0x80) == 0)
				return (Int16)(data[pos + 1] * 256 + data[pos + 0]);

			return (Int16)(-(((~data[pos + 1] & 0x7F) * 256 + (byte)~data[pos + 0]) + 1));
		}

		public static UInt16 uint16(byte[] data, int pos)
		{
			return (UInt16)(data[pos + 1] * 256 + data[pos + 0]);
		}

		/// <summary>
		/// Unpacks a packed date: bits 15..9 are years after 2000, bits 8..5 the month, bits 4..0
		/// the day. The time word counts 2-second steps, so `Zeit` 1800 adds one hour. For example,
		/// `Datum` 1057 gives year 2002, month 1, day 1. A month or day of 0 throws; that gives
		/// false with `DateTime.MinValue`.
		/// </summary>
		public static Boolean dWort2Zeitstempel(UInt16 Datum, UInt16 Zeit, out DateTime Zeitstempel)
		{
			try
			{
				Zeitstempel = new DateTime((Datum >> 9) + 2000, (Datum >> 5) & 0xF, Datum & 0x1F).AddSeconds(Zeit * 2.0);
			}
			catch (Exception ex) { debug(DebugMode.Debug, "Modbus::ReadData <section ttr time control>: " + ex.Message); Zeitstempel = DateTime.MinValue; return false; }

			return true;
		}

		/// <summary>
		/// Maps the value linearly from 3.0 V upward, at 0.006 V per unit: 50 gives 3.3 and 100
		/// gives 3.6.
		/// </summary>
		public static float Batteriespannung(UInt16 kapazität)
		{
			return (float)Math.Round(3f + (float)(kapazität * 0.6 / 100), 2);
		}

		/// <summary>
		/// A time of exactly midnight is shown as the date alone; any other time uses the current
		/// culture's full date-and-time format.
		/// </summary>
		public static String dbTime(DateTime zeitstempel)
		{
			if (zeitstempel.Hour == 0 && zeitstempel.Minute == 0 && zeitstempel.Second == 0)
				return zeitstempel.ToString("dd.MM.yyyy");
			else
				return zeitstempel.ToString();
		}

		/// <summary>
		/// Packs the last two decimal digits into one BCD byte: 47 gives 0x47, and 2024 is reduced
		/// to 24, giving 0x24.
		/// </summary>
		public static char toBCD(int w)
		{
			w = w % 100;
			return (char)(((w / 10) << 4) | (w % 10));
		}


		#region Conversion from and to local temperature (°C or °F)
		/// <summary>
		/// Wenn true so wird die Temperatur in °F angezeigt, ansonsten in °C
		/// </summary>
		public static Boolean Fahrenheit
		{
			get { return mFahrenheit; }
			// The setter also stores the choice in the registry, where `InitAlnoNex` reads it at
			// the next start.
			set
			{
				mFahrenheit = value;
				registrySetOption(LAST_SELECTED_GRAD, value.ToString());
			}
		}

		public static double CelsiusToFahrenheit(double Celsius, byte decimals = 1)
		{
			// 20 °C gives 68. `Math.Round` throws when `decimals` is above 15, and that case
			// returns NaN.
			try { return Math.Round(Celsius * 1.8 + 32, decimals); }
			catch { return double.NaN; }
		}

		public static double FahrenheitToCelsius(double Fahrenheit, byte decimals = 1)
		{
			try { return Math.Round((Fahrenheit - 32) / 1.8, decimals); }
			catch { return double.NaN; }
		}

		/// <summary>
		/// Input is always in Celsius; the result is in the unit chosen by `Fahrenheit`, rounded to
		/// `decimals` places.
		/// </summary>
		public static double ToLocalTemperature(double Grad, byte decimals = 1)
		{
			if (mFahrenheit)
				return CelsiusToFahrenheit(Grad, decimals);

			try { return Math.Round(Grad, decimals); }
			catch { }

			return double.NaN;
		}

		public static string ToLocalTemperatureString(double Grad, byte decimals = 1)
		{
			ToLocalTemperature(Grad, decimals);

			if (mFahrenheit)
				return ToLocalTemperature(Grad, decimals) + "°F";

			return ToLocalTemperature(Grad, decimals) + "°C";
		}

		/// <summary>
		/// Same conversion as above, but the converted value is also written back into `Grad`.
		/// </summary>
		public static double ToLocalTemperature(ref double Grad, byte decimals = 1)
		{
			if (mFahrenheit)
				return Grad = CelsiusToFahrenheit(Grad, decimals);

			try { return Grad = Math.Round(Grad, decimals); }
			catch { }

			return Grad = double.NaN;
		}

		/// <summary>
		/// Rewrites every "°C" reading in a text to Fahrenheit when Fahrenheit is chosen. It walks
		/// back from each "°C" while the text before it still parses as a number, keeping the
		/// longest parse. For "Temp 21.5°C", the parse still succeeds on " 21.5", stops at 'p', and
		/// the space is put back, giving "Temp 70.7°F". If no number comes before "°C", only the
		/// unit is changed. Each pass removes one "°C", so the loop ends.
		/// </summary>
		public static string LocalTemperatureMessageConverter(string message)
		{
			if (!mFahrenheit)
				return message;

			while (message.Contains("°C"))
			{
				int ZahlEnde = message.IndexOf("°C");
				int ZahlStart = ZahlEnde - 1;
				double Zahl;
				double Value = double.NaN;

				while (ZahlStart >= 0 && double.TryParse(message.Substring(ZahlStart, ZahlEnde - ZahlStart), out Zahl))
				{
					--ZahlStart;
					Value = Zahl;
				}

				if (double.IsNaN(Value))
					message = message.Substring(0, ZahlEnde) + LocalTemperatureUnit + message.Substring(ZahlEnde + 2);
				else
					message = message.Substring(0, ZahlStart + 1) + (message[ZahlStart + 1] == ' ' ? " " : "") + ToLocalTemperature(Value, 1) + LocalTemperatureUnit + message.Substring(ZahlEnde + 2);
			}

			return message;
		}

		/// <summary>
		/// The reverse of `ToLocalTemperature`: it takes a value in the chosen unit and returns
		/// Celsius, so 68 °F gives 20.
		/// </summary>
		public static double ToCelsius(double GradX, byte decimals = 1)
		{
			if (mFahrenheit)
				return FahrenheitToCelsius(GradX, decimals);

			try { return Math.Round(GradX, decimals); }
			catch { }

			return double.NaN;
		}

		public static string LocalTemperatureUnit
		{
			get { return mFahrenheit ? "°F" : "°C"; }
		}
		#endregion
		#endregion

		#region Encryption and decription

        /// <summary>
        /// Encrypts the specified original.
        /// </summary>
        /// <param name="Original">Zu verschlüsselnde Zeichenkette.</param>
        /// <returns>Verschlüsselte Zeichenkette.</returns>
		public static string Crypt(string Original)
		{
			// Both methods derive the same 3DES key from `CryptPassword` with an empty salt and
			// use an all-zero IV. `Crypt` and `Decrypt` must keep these settings identical, or
			// stored values no longer round-trip.
			const string password = CryptPassword;

			//	initializing cryptographic service provider
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			tdes.IV = new Byte[8];
			
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[0]);
			tdes.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);

			//	encrypting data in a memory stream
			MemoryStream msEncrypt = new MemoryStream(Original.Length * 2);
			CryptoStream csEncrypt = new CryptoStream(msEncrypt, tdes.CreateEncryptor(), CryptoStreamMode.Write);
			
			// The text is encrypted as UTF-8 and the result is returned as Base64, which is the
			// form `Decrypt` expects.
			byte[] inData = System.Text.Encoding.UTF8.GetBytes(Original);
			csEncrypt.Write(inData, 0, inData.Length);
			csEncrypt.FlushFinalBlock();
			
			byte[] outData = new byte[msEncrypt.Length];
			msEncrypt.Position = 0;
			msEncrypt.Read(outData, 0, (int)msEncrypt.Length);
			csEncrypt.Close();

			return Convert.ToBase64String(outData);
		}

        /// <summary>
        /// Decrypts the specified encrypted string.
        /// </summary>
        /// <param name="Encrypted">Verschlüsselte Zeichenkette.</param>
        /// <returns>Entschlüsselte Zeichenkette.</returns>
		public static string Decrypt(string Encrypted)
		{
			const string password = CryptPassword;

			// Bad Base64, a wrong length or bad padding all end up here; the error is logged and
			// "" is returned.
			try
			{
				//	initializing cryptographic service provider
				TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
				tdes.IV = new Byte[8];

				PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[0]);
				tdes.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);

				//	decrypting data in a memory stream
				byte[] inData = Convert.FromBase64String(Encrypted);
				MemoryStream msDecrypt = new MemoryStream(Encrypted.Length);
				CryptoStream csDecrypt = new CryptoStream(msDecrypt, tdes.CreateDecryptor(), CryptoStreamMode.Write);

				csDecrypt.Write(inData, 0, inData.Length);
				csDecrypt.FlushFinalBlock();

				byte[] outData = new byte[msDecrypt.Length];
				msDecrypt.Position = 0;
				msDecrypt.Read(outData, 0, (int)msDecrypt.Length);
				csDecrypt.Close();

				return System.Text.Encoding.UTF8.GetString(outData);
			}
			catch (Exception ex)
			{
				debug(ex);
			}

			return "";
		}
		#endregion

		/// <summary>
		/// Removes every excluded character from the text box while keeping the caret on the same
		/// character. For "a'b'c" with the caret at 5, both apostrophes lie before it, so the text
		/// becomes "abc" with the caret at 3. Each `Text` assignment can fire the box's change
		/// handler again; the list check makes such nested calls return at once.
		/// </summary>
		public static void ClearName(TextBox textBox, List<char> ExclusionList = null)
		{
			if (preventTextBoxClearNameList.Contains(textBox))
				return;

			preventTextBoxClearNameList.Add(textBox);

			if (ExclusionList == null)
				ExclusionList = NameExclusionList;

			int cursorPos = textBox.SelectionStart;

			for (int i = 0; i < textBox.Text.Length; )
				if (ExclusionList.Contains(textBox.Text[i]))
				{
					// Only a character removed in front of the caret moves it back, so the caret
					// stays on its character.
					if (i < cursorPos)
						--cursorPos;

					textBox.Text = textBox.Text.Remove(i, 1);
				}
				else
					++i;

			textBox.SelectionStart = cursorPos;

			preventTextBoxClearNameList.Remove(textBox);
		}

		/// <summary>
		/// A stack of action texts shown in the status bar; `Action` is always the newest entry, or
		/// "" when the list is empty. `Add` and `Remove` hide the base methods, so they only notify
		/// the callback when called through an `ActionList` reference.
		/// </summary>
		public class ActionList : List<string>
		{
			public string Action = "";
			private EventHandler mCallback;

			public ActionList(EventHandler callback)
			{
				mCallback += callback;
			}

			new public void Add(string newAction)
			{
				base.Add(newAction);
				Action = newAction;
				mCallback(this, new EventArgs());
			}

			/// <summary>
			/// An empty string clears every entry. An action that is not in the list changes
			/// nothing and sends no callback.
			/// </summary>
			new public void Remove(string removeAction)
			{
				if (removeAction == "")
					Clear();
				else if (!Contains(removeAction))
					return;
				else
					base.Remove(removeAction);

				if (Count > 0)
					Action = this[Count - 1];
				else
					Action = "";

				mCallback(this, new EventArgs());
			}
		}

		public static Form Form_Main
		{
			get { return mForm_Main; }
		}

		public static void TTPBeep()
		{
			TTP.Beep();
		}

		public static void Beep()
		{
			Console.Beep(); Thread.Sleep(200);
			Console.Beep();
		}

		public static void TTPSignalState(bool ok)
		{
			TTP.SignalState(ok);
		}

		/// <summary>
		/// Puts the device back into binary mode and signals failure before the dialog shows. By
		/// default a hint to repeat the step is appended after a blank line. It always returns
		/// false, so callers can return its result directly.
		/// </summary>
		public static Boolean MessageBoxKommunikationsfehler(string Fehler = "", Boolean Wiederholungshinweis = true)
		{
			TTP.BinaryMode = true;
			TTP.SignalState(false);

			if (Wiederholungshinweis)
			{
				if (Fehler != "")
					Fehler += "\r\n";

				Fehler += "\r\n" + language.Vorgang_Wiederholen;
			}

			MessageBox.Show(Fehler, language.Kommunikationsfehler, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return false;
		}

		#region IsValidEmailList(
		/// <summary>
		/// zerlegt eine mit Semikolon getrennte Liste von EMail-Adressen in einzelene Adressen und prüft diese jeweils einzeln
		/// </summary>
		public static bool IsValidEmailList(string EmailList)
		{
			// Split always yields at least one entry; an empty input gives one empty entry, which
			// fails `IsValidEmail`.
			string[] EMailAdressen = EmailList.Split(';');
			if (EMailAdressen.Length == 0)
				return false;


			foreach (string EMailAdresse in EMailAdressen)
				if (!IsValidEmail(EMailAdresse))
					return false;

			return true;

		}
		#endregion

		#region IsValidEmail(
		/// <summary>
		/// Liefert true, wenn der Parameter eine gültige e-Mail-Adresse ist
		/// </summary>
		/// <param name="email">E-Mail-Adresse</param>
		public static bool IsValidEmail(string email)
		{
			if (!email.Contains('@') || !email.Contains('.'))
				return false;

			try
			{
				var addr = new System.Net.Mail.MailAddress(email);
				return addr.Address == email.Trim();
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region IsValidIP4(
		public static bool IsValidIP4(string IP4)
		{
			if (IP4.Length - IP4.Replace(".","").Length != 3)
				return false;

			System.Net.IPAddress result;
			if (System.Net.IPAddress.TryParse(IP4, out result))
			{
				switch (result.AddressFamily)
				{
					case System.Net.Sockets.AddressFamily.InterNetwork: return true;
					case System.Net.Sockets.AddressFamily.InterNetworkV6: return false;
				}
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Three-state value whose default is `Unknown`. Because of the `true` and `false`
		/// operators, `if (t)` runs only for `True`. `Unknown` satisfies neither, and casting it to
		/// `bool` throws `InvalidCastException`.
		/// </summary>
		public struct Tribool : IEquatable<Tribool>
		{
			private readonly TriboolState state;

			public static Tribool True { get { return new Tribool(true); } }
			public static Tribool False { get { return new Tribool(false); } }
			public static Tribool Unknown { get { return new Tribool(); } }

			public Tribool(bool state) { this.state = state ? TriboolState.True : TriboolState.False; }

			public static bool operator true(Tribool value) { return value.state == TriboolState.True; }
			public static bool operator false(Tribool value) { return value.state == TriboolState.False; }

			public static Boolean operator ==(Tribool x, Tribool y) { return x.state == y.state; }
			public static Boolean operator !=(Tribool x, Tribool y) { return x.state != y.state; }

			public override string ToString() { return state.ToString(); }
			public override bool Equals(object obj)
			{
				if (obj == null || !(obj is Tribool))
					return false;

				return Equals((Tribool)obj);
			}
			public bool Equals(Tribool value) { return value == this; }
			public override int GetHashCode() { return state.GetHashCode(); }

			public static implicit operator Tribool(bool value) { return new Tribool(value); }
			public static explicit operator bool(Tribool value)
			{
				switch (value.state)
				{
					case TriboolState.True: return true;
					case TriboolState.False: return false;
					default: throw new InvalidCastException();
				}
			}

			enum TriboolState { Unknown = 0, True = 1, False = 2 }
		}

		#region constants

		/// <summary>
		/// The `debug` overloads handle only `Debug`, `Native` and `FileOnly`; a message sent with
		/// any other member is not written.
		/// </summary>
		public enum DebugMode
		{
			Debug,
			TTR_ClearScreen,
			TTR_Info,
			TTR_Telegram,
			TTR_Kommunikationsoutput,
			Native,
			FileOnly,
		}

		public enum RestartForm
		{
			None,
			LogIt,
			Commissioning
		}

		/// <summary>
		/// The member order matches the indexes of `CULTURE_STRING` and of the code array in
		/// `SetCurrentCulture`, so reordering it breaks both lookups.
		/// </summary>
		public enum CULTURE
		{
			AutoDetect,
			Deutsch,
			Englisch,
			Franzoesisch,
			Polnisch
		}
		#endregion

		#region NEU: debug
		private static string mProgramSubKey;

		/// <summary>
		/// Marshals itself to the text box's UI thread. When the text passes 100,000 characters,
		/// only the last 10,000 are kept, and the box scrolls to the end.
		/// </summary>
		private static void InvokeDebug(string Msg)
		{
			if (mTextBox_debug.InvokeRequired)
			{
				try
				{
					mTextBox_debug.BeginInvoke(new InvokeDebug_delegate(InvokeDebug), Msg);
				}
				catch (Exception e)
				{
					debug(e);
				}
			}
			else
			{
				try
				{
					//	fügt Ausgabetext an das Ende des Textboxes an
					mTextBox_debug.AppendText(Msg);

					//	kürzt den Inhalt auf die letzten 10.000 Zeichen, sobald die Textbox länger als 100.000 Zeichen ist
					if (mTextBox_debug.Text.Length > 100000)
						mTextBox_debug.Text = mTextBox_debug.Text.Substring(mTextBox_debug.Text.Length - 10000);

					mTextBox_debug.SelectionStart = mTextBox_debug.Text.Length;
					mTextBox_debug.ScrollToCaret();
				}
				catch { }
			}
		}

		public static Boolean TTR_Mitschnitt
		{
			get { return TTRlog != null; }
			// Turning recording on opens TTR.txt in append mode and writes an "open" line; doing
			// it again keeps the same writer. Turning it off writes a "close" line and always
			// drops the writer, even when closing fails.
			set
			{
				if (value)
				{
					if (TTRlog == null)
					{
						try
						{
							TTRlog = new StreamWriter(TTRFilePathName, true);
							TTRlog.WriteLine(TTRlog.NewLine + TTRlog.NewLine + " ------------------------- " + DateTime.Now.ToString() + " : open -------------------------- ");
						}
						catch (Exception ex) { TTRlog = null; debug(ex); }
					}
				}
				else
				{
					if (TTRlog != null)
					{
						try
						{
							TTRlog.WriteLine(" ------------------------- " + DateTime.Now.ToString() + " : close ------------------------- ");
							TTRlog.Close();
						}
						catch (Exception ex) { debug(ex); }
					}

					TTRlog = null;
				}
			}
		}

		public static Boolean TTRTelegramOutput
		{
			set { ttrTelegramOutput = value; }
		}

		public static void debug(string debugTxt)
		{
			debug(DebugMode.Debug, debugTxt);
		}

		/// <summary>
		/// `Debug` and `FileOnly` prefix a timestamp and indent the following lines to line up
		/// under the text. `Native` writes the text unchanged. `FileOnly` goes only to the trace
		/// listeners, not to the text box.
		/// </summary>
		public static void debug(DebugMode Mode, string debugTxt)
		{
			switch (Mode)
			{
				case DebugMode.Debug:
					debugTxt = debugTxt.Replace("\r\n", "\r\n\t\t    ");
					debugTxt = System.DateTime.Now.ToString() + "   " + debugTxt + "\r\n";

					if (Debug_Mode) { Trace.Write(debugTxt); InvokeDebug(debugTxt); }
					break;

				case DebugMode.Native:
					if (Debug_Mode) { Trace.Write(debugTxt); InvokeDebug(debugTxt); }
					break;

				case DebugMode.FileOnly:
					debugTxt = debugTxt.Replace("\r\n", "\r\n\t\t    ");
					debugTxt = System.DateTime.Now.ToString() + "   " + debugTxt + "\r\n";
					if (Debug_Mode) { Trace.Write(debugTxt); }
					break;
			}
		}

		public static void debug(Exception ex)
		{
			string debugTxt = "--------------------------------- Exception @ " + DateTime.Now.ToString() + "---------------------------------\r\n" + ex.Message + "\r\n" + (ex.InnerException == null ? "" : "Inner Exception: " + ex.InnerException.Message + "\r\n") + ex.StackTrace + "\r\n------------------------------------------------ End Exception -------------------------------------------------\r\n";

			if (Debug_Mode)
			{
				Trace.WriteLine(debugTxt); InvokeDebug(debugTxt);
			}
		}

		/// <summary>
		/// Must run after `mProgramSubKey` is set, because the debug file name is built from it.
		/// `-DEBUG` anywhere on the command line, in any letter case, switches debug output on.
		/// </summary>
		private static void CheckDebugMode()
		{
			DebugFileName = DebugFileName.Replace("<ProgramSubKey>", mProgramSubKey);
			DebugFilePathName = MyDocuments + "\\" + DebugFileName;

			NewDebugFileCheck();

			Debug_Mode = Environment.CommandLine.ToUpper().Contains("-DEBUG");

			if (Debug_Mode)
			{
				// The trace listener appends to the debug file in My Documents\AlnoNex; AutoFlush
				// writes each entry at once.
				TextWriterTraceListener mTextWriterTraceListener = new TextWriterTraceListener(DebugFilePathName);
				Trace.Listeners.Add(mTextWriterTraceListener);
				Trace.AutoFlush = true;
				Trace.WriteLine("\r\n\r\n\r\n");

				debug(DebugMode.Debug, "------------------------------ AlnoNex " + mProgramSubKey + " started ------------------------------");
				var version = string.Format("Version {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
				debug(DebugMode.Debug, version + "\r\n");
			}
		}

		/// <summary>
		/// Matches the current debug file and every file whose name ends with it. The current file
		/// is renamed once it is larger than 2 MiB; any other match is deleted. The renamed copy
		/// carries a minute_hour_date stamp, so its name no longer ends with the file name and it
		/// is kept.
		/// </summary>
		private static void NewDebugFileCheck()
		{
			System.IO.DirectoryInfo di = new DirectoryInfo(MyDocuments);
			foreach (System.IO.FileInfo file in di.GetFiles("*" + DebugFileName))
			{
				if (file.Name == DebugFileName)
				{
					if (file.Length > 1024 * 1024 * 2)
					{
						try { file.MoveTo(DebugFilePathName.Replace(".txt", "_" + System.DateTime.Now.ToString("mm_HH_dd.MM.yyyy") + ".txt")); }
						catch { }
					}
				}
				else
				{
					try { file.Delete(); }
					catch (Exception ee) { debug(ee); }
				}
			}
		}
		#endregion

		#region TTP

		#region Kommunikationsschnittstelle
		/// <summary>
		/// If a port is given with `-COM` on the command line, that port is opened at once;
		/// otherwise `TTP_Listener` reports attach and detach events. The receive event is hooked
		/// later, on its own thread.
		/// </summary>
		private static void InitTTP()
		{
			TTP = new Class_TTP();

			CheckCommandlineRadioChannel();

			if (CommandlineTTPComPort == -1)
				ttpStatus = new Seldarel.AlnoNex.TTP_Listener(ttpListener_TTPAttached, ttpListener_TTPQueryDetache, ttpListener_TTPDetached, ttpListener_PowermodeChanged);
			else
				ttpListener_TTPAttached(null, new Seldarel.AlnoNex.TTP_EventArgs("COM" + CommandlineTTPComPort.ToString()));

			Thread startMessageReceivedEvents = new Thread(MessageReceivedStart) { Name = "TTPMessageReceiveEventStart" };
			startMessageReceivedEvents.Start();
		}

		/// <summary>
		/// Subscribes only after a one-second delay, so messages received before then never reach
		/// the queue.
		/// </summary>
		private static void MessageReceivedStart()
		{
			Thread.Sleep(1000);
			TTP.MessageReceived += ttp_MessageReceived;
		}

		public static Boolean IsNameChar(char Zeichen)
		{
			return !NameExclusionList.Contains(Zeichen);
		}

		/// <summary>
		/// liefert eine gefundenen Portnummer aus der Aufrufparameterzeile oder -1
		/// </summary>
		private static int CommandlineTTPComPort
		{
			// Parsed again from the command line on every read. "-com 4" gives 4; "-COM" with no
			// digits after it gives an empty string, so the result is -1.
			get
			{
				if (!Environment.CommandLine.ToUpper().Contains("-COM"))
					return -1;

				//	Index ermitteln, wo die Zeichenfolge "-COM" beginnt
				int Start = Environment.CommandLine.ToUpper().IndexOf("-COM") + 4;

				//	Offset bis nach evtl. Leerzeichen
				while (Start < Environment.CommandLine.Length && (Environment.CommandLine[Start] == ' '))
					++Start;

				//	Länge der folgenden Zahl
				int Length = 0;
				while ((Start + Length < Environment.CommandLine.Length) && char.IsDigit(Environment.CommandLine[Start + Length]))
					++Length;

				int result;
				if (int.TryParse(Environment.CommandLine.Substring(Start, Length), out result))
					return result;

				return -1;
			}
		}

		/// <summary>
		/// The channel text is every space and digit right after "CHANNEL", so "channel 12" gives "
		/// 12" and then 12. A number that does not fit a byte, such as 300, makes `byte.TryParse`
		/// store 0.
		/// </summary>
		private static void CheckCommandlineRadioChannel()
		{
			if (Environment.CommandLine.ToUpper().Contains("CHANNEL"))
			{
				//	Offset bis nach evtl. Leerzeichen oder Ziffern ermitteln
				int Start = 0;
				string sub = Environment.CommandLine.Substring(Environment.CommandLine.ToUpper().IndexOf("CHANNEL") + 7);
				while ((Start < sub.Length) && ((sub[Start] == ' ') || (sub[Start] >= '0' && sub[Start] <= '9')))
					++Start;

				//	möglicher Funkkanal
				if (Start > 0)
					byte.TryParse(sub.Substring(0, Start), out Funkkanal);
			}
			else if (Application.CurrentCulture.Name == "en-US")
				Funkkanal = 1;

			debug("CurrentCulture = " + Application.CurrentCulture.Name);
			debug("TTP-Channel: " + Funkkanal.ToString());
		}
		#endregion

		#region TTP-Event-Handler
		/// <summary>
		/// Retries opening the port, and then setting the channel, until either succeeds or the
		/// user cancels. Cancelling after the port is open closes it again. Only full success turns
		/// the LED green and updates the status label.
		/// </summary>
		private static void ttpListener_TTPAttached(object sender, Seldarel.AlnoNex.TTP_EventArgs e)
		{
			debug("Configurator @ " + e.PortName + " detected");

			#region open connected TTP and set it to known frequency
			//  wait a little to ensure Port is functional
			Thread.Sleep(500);

			while (!TTP.PortOpen(e.PortName))
				if (MessageBox.Show(language.Form_LogIt_TTP_Kommunikationsfehler, language.Form_LogIt_TTP_detektiert, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
					return;

			Boolean setFunkkanal = TTP.SetChannelRF(Funkkanal);

			while (!setFunkkanal)
			{
				if (MessageBox.Show(language.Form_LogIt_TTP_SetChannelRF_Fehlgeschlagen, language.Form_LogIt_TTP_detektiert, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
				{
					TTP.PortClose(false);
					return;
				}
				else
					setFunkkanal = TTP.SetChannelRF(Funkkanal);
			}

			TTP.SetLED(Class_TTP.LEDSTATE.GREEN, 15000);
			#endregion

			mToolStripStatusLabel_TTPstatus.Text = language.TTP_über_Port.Replace("<port>", e.PortName);
			mToolStripStatusLabel_TTPstatus.ForeColor = System.Drawing.SystemColors.ControlText;
		}

		private static void ttpListener_TTPQueryDetache(object sender, Seldarel.AlnoNex.TTP_EventArgs e)
		{
			mToolStripStatusLabel_TTPstatus.Text = language.TTP_nicht_angeschlossen;
			mToolStripStatusLabel_TTPstatus.ForeColor = System.Drawing.SystemColors.GrayText;

			TTP.SetLED(Class_TTP.LEDSTATE.FREE, 15000);
		}

		/// <summary>
		/// Acts only for the port in use. If the firmware version can still be read, the port is
		/// handed back to the listener and stays open; otherwise it is marked as not connected and
		/// closed.
		/// </summary>
		private static void ttpListener_TTPDetached(object sender, Seldarel.AlnoNex.TTP_EventArgs e)
		{
			debug(DebugMode.Debug, e.PortName + " detached?");

			if (TTP != null && e.PortName == TTP.PortName)
			{
				string hinweis;

				if (!TTP.ReadFirmwareVersionTTP(out hinweis))
				{
					mToolStripStatusLabel_TTPstatus.Text = language.TTP_nicht_angeschlossen;
					mToolStripStatusLabel_TTPstatus.ForeColor = System.Drawing.SystemColors.GrayText;

					TTP.PortClose(false);
				}
				else
					ttpStatus.ReAdd(e.PortName);
			}
		}

		/// <summary>
		/// Closes the port on suspend and reopens the same port name on resume.
		/// </summary>
		private static void ttpListener_PowermodeChanged(object sender, Seldarel.AlnoNex.PowerMode_EventArgs e)
		{
			if (e.Suspend)
				TTP.PortClose(false);
			else
				TTP.PortOpen(TTP.PortName);
		}
		#endregion

		#region RTC
		//
		//	parameter Check :
		//		= false		prüft nur auf Erfolg des Setzens des RTCs
		//		= true		prüft zusätzlich auf Genauigkeit (< 2000ms) des gesetzten RTCs
		//
		public static Boolean setRTC(Class_TTP.KANAL Kanal, uint Seriennummer = 0, Boolean Check = false)
		{
			// UTC is used, and the clock is read again while it shows second 59; every value
			// written below comes from this one snapshot.
			DateTime now = DateTime.UtcNow;
			while (now.Second == 59) {
				System.Threading.Thread.Sleep(50);
				now = DateTime.UtcNow;
			}

			UInt16 w = 0;
			// Two BCD bytes per word: minute 5 and second 30 give 0x0530. The day/hour and
			// year/month words below are packed the same way.
			w = (UInt16)((toBCD(now.Minute) << 8) | toBCD(now.Second));
			if (!TTP.WriteNV(ref w, 66, ref Seriennummer, Kanal, 2))
				return false;
			System.Threading.Thread.Sleep(200);

			w = (UInt16)((toBCD(now.Day) << 8) | toBCD(now.Hour));
			if (!TTP.WriteNV(ref w, 68, ref Seriennummer, Kanal, 2))
				return false;
			System.Threading.Thread.Sleep(200);

			w = (UInt16)((toBCD(now.Year) << 8) | toBCD(now.Month));
			if (!TTP.WriteNV(ref w, 71, ref Seriennummer, Kanal, 2))
				return false;
			System.Threading.Thread.Sleep(200);

			// With `Check`, the clock is read back and the result is whether the read-back time
			// minus the current UTC time is below 2000 ms.
			if (Check)
			{
				DateTime RTC;
				if (!getRTC(out RTC, Kanal, Seriennummer))
					return false;
				else
					return (RTC - DateTime.UtcNow).TotalMilliseconds < 2000;
			}

			return true;
		}

		/// <summary>
		/// Reads the packed date word and a minute-of-day word. A minute value of 1440 or more is
		/// rejected. For example, date 1057 gives year offset 2, month 1, day 1, and time 754 gives
		/// 12:34. Seconds are always 0, and an impossible date is logged and gives false.
		/// </summary>
		public static Boolean getRTC(out DateTime rtcTime, Class_TTP.KANAL Kanal, uint Seriennummer = 0)
		{
			rtcTime = DateTime.MinValue;
			UInt16 timeValue = 0;
			UInt16 dateValue = 0;

			if (TTP.ReadNV(0, 66, out dateValue, ref Seriennummer, Kanal) && TTP.ReadNV(0, 65, out timeValue, ref Seriennummer, Kanal))
			{
				if (timeValue >= 1440)
					return false;

				// A time of 0 is midnight: the date is read once more, as the day may have turned
				// between the two reads.
				if (timeValue == 0 && !TTP.ReadNV(0, 66, out dateValue, ref Seriennummer, Kanal))
					return false;

				try
				{
					rtcTime = new DateTime(2000 + (dateValue / 512), (dateValue % 512) / 32, dateValue % 32, (UInt16)(timeValue / 60), (UInt16)(timeValue % 60), 0);
					return true;
				}
				catch (Exception e)
				{
					debug(e);
				}
			}

			return false;
		}
		#endregion
		#endregion

		#region Windows
		/// <summary>
		/// Gibt die aktuelle Position des Mauszeigers relativ zum Hauptfenster zurück
		/// </summary>
		public static Point FormMousePos
		{
			// Converts the screen position from `MousePos` into client coordinates of the main
			// form.
			get { return mForm_Main.PointToClient(MousePos); }
		}

		/// <summary>
		/// Gibt die aktuelle Position des Mauszeigers relativ zum Desktop zurück
		/// </summary>
		public static Point MousePos
		{
			get
			{
				POINT point;

				// `GetCursorPos` returns screen coordinates; the struct converts to a `Point` on
				// return.
				GetCursorPos(out point);
				return point;
			}
		}
		#endregion

		#region Culture

		/// <summary>
		/// Sets the Current culture. First reads the culture from registry
		/// </summary>
		public static void InitCulture()
		{
			// Sets the subkey from the product name because this runs before InitAlnoNex and
			// reads the registry.
			mProgramSubKey = System.Windows.Forms.Application.ProductName.Replace("AlnoNex ", "");
			// An empty value keeps the system culture for the UI as well; any other value is used
			// as a culture name for both the format and UI cultures.
			string command = registryGetOption(LAST_SELECTED_CULTURE);

			if (command == "")
				System.Threading.Thread.CurrentThread.CurrentUICulture = Application.CurrentCulture;
			else
			{
				CultureInfo newCulture = new System.Globalization.CultureInfo(command);
				System.Windows.Forms.Application.CurrentCulture = newCulture;
				System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
			}

			// Any culture other than German falls back to "en" whenever the language resource
			// `GermanSet` is "true".
			if (!Application.CurrentCulture.Name.StartsWith("de") && language.GermanSet == "true")
			{
				Application.CurrentCulture = new CultureInfo("en");
				System.Threading.Thread.CurrentThread.CurrentUICulture = Application.CurrentCulture;
			}
		}

		/// <summary>
		/// The enum value indexes the culture codes, so `AutoDetect` stores "", which `InitCulture`
		/// treats as the system culture. The choice is saved before the restart prompt; if the user
		/// cancels, it takes effect at the next start.
		/// </summary>
		public static void SetCurrentCulture(CULTURE culture)
		{
			string[] currentCulture = { "", "de", "en", "fr", "pl" };
			string command = registryGetOption(LAST_SELECTED_CULTURE);
			if (command != currentCulture[(int)culture])
			{
				registrySetOption(LAST_SELECTED_CULTURE, currentCulture[(int)culture]);
				if (MessageBox.Show(language.NeustartWegenSprachwechsel, language.NeustartWegenSprachwechselHeader, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
					return;

				Application.Restart();
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Delegate types used to re-post calls to the UI thread through `BeginInvoke`;
		/// `parseProtokol_delegate` is the type of the callback run by the queue worker.
		/// </summary>
		private delegate void InvokeDebug_delegate(string Msg);

		private delegate void actionChangeCallback_delegate(object sender, EventArgs e);

		public delegate void parseProtokol_delegate(MessageReceived_EventArgs Message);

		private delegate void setProgressBar_delegate(int value);
	} // class Global
} // Namespace Seldarel.AlnoNex

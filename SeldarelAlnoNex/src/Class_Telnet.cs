/*
 * Opens a telnet session on port 23, logs in by matching fixed prompts, and passes received text
 * to a callback. The private Connect does the login with up to three attempts and stores the url
 * and credentials. The constructor, the public Connect and the static Send all go through it. A
 * reader thread polls the stream for the receiver. A 15-second timer runs while reconnect is on or
 * a state handler is attached; it detects a dropped socket, reports Closed and, with reconnect,
 * logs in again. Close sets the shared Break flag to stop the reader and the poll, and a
 * successful login clears it.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace Seldarel.AlnoNex
{
	public class Class_Telnet
	{
		public enum ConnectionState
		{
			Connecting, Connected, Closed
		}

		public delegate void ConnectionStateChanged(Object sender, ConnectionState state);
		/// <summary>
		/// Adding a handler starts the poll so the handler hears about drops. Removing the last one
		/// stops the poll only when reconnect is off, because reconnecting depends on it.
		/// </summary>
		public event ConnectionStateChanged connectionStateChanged {
			add {
				_connectionStateChanged += value;
				checkConnection.Change(15000, 15000);
			}
			remove {
				_connectionStateChanged -= value;
				if ((_connectionStateChanged == null || _connectionStateChanged.GetInvocationList().Length == 0) && !reconnect) {
					checkConnection.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
		}
		private event ConnectionStateChanged _connectionStateChanged;

		public delegate void MessageReceiver(Object sender, String Message);

		private String mUrl;
		private String mUser = "Seldarel";
		private String mPassword = "admin";

		private TcpClient tc;
		private NetworkStream ns;

		private Thread telnetReader;
		private bool Break;

		private MessageReceiver receiver;

		/// <summary>
		/// This changes only through eventState, so handlers fire once per real change.
		/// </summary>
		ConnectionState _connState = ConnectionState.Closed;
		System.Threading.Timer checkConnection;
		bool reconnect;

		public Class_Telnet()
		{
			// The timer gets no due time here, so it stays idle until Change is called.
			checkConnection = new System.Threading.Timer(checkConnection_tick);
		}

		public Class_Telnet(String Url, out String errTxt, MessageReceiver Receiver = null, bool Reconnect = false, String User = "seldarel", String Password = "admin")
		{
			checkConnection = new System.Threading.Timer(checkConnection_tick);
			reconnect = Reconnect;
			if (reconnect) checkConnection.Change(15000, 15000);

			errTxt = "";
			receiver = Receiver;
			// On failure the constructor returns with errTxt set and no reader thread. With
			// reconnect on, the poll keeps trying.
			try {
				Connect(Url, User, Password);
			} catch (Exception ex) {
				errTxt = ex.Message;
				Global.debug(ex);
				return;
			}
			if (Receiver != null) {
				telnetReader = new Thread(readTelnet);
				telnetReader.Name = Url + " TelnetReader";
				telnetReader.Start();
			}
		}

		private void checkConnection_tick(object state)
		{
			// The state still says Connected but the socket is gone. Report Closed, let the reader
			// end, then clear Break again, because Close sets it and would otherwise block the
			// reconnect below.
			if (_connState == ConnectionState.Connected && !this.Connected) {
				eventState = ConnectionState.Closed;
				Close();
				if (telnetReader != null) telnetReader.Join();
				Break = false;
			}
			if (reconnect && !Connected && !Break) {
				try {
					// The timer is stopped while this tick sleeps, so no second tick starts during
					// the wait.
					checkConnection.Change(Timeout.Infinite, Timeout.Infinite);
					// The 30 seconds are split into one-second sleeps, so Close or Global.Break
					// ends the wait quickly. Returning here leaves the timer stopped.
					for (int n = 0; n < 30; ++n) {
						Thread.Sleep(1000);
						if (Global.Break || Break) return;
					}
					// Logs in again with the stored credentials.
					Connect(mUrl, mUser, mPassword);
					if (receiver != null && _connState == ConnectionState.Connected) {
						telnetReader = new Thread(readTelnet);
						telnetReader.Name = mUrl + " TelnetReader";
						telnetReader.Start();
					}
				} catch (Exception ex) {
					Global.debug(ex);
				}
				checkConnection.Change(15000, 15000);
			}
		}

		private void readTelnet()
		{
			if (ns == null || !ns.CanRead) return;
			byte[] buffer = new byte[1024];
			int count = 0;
			String readString = "";
			while (!Global.Break && !Break) {
				try {
					// This drains what is available, then sleeps 200 ms. Text piles up until a
					// chunk contains CRLF, and then all of it goes out at once. For example, reads
					// of "OK" and then "\r\nVA" deliver "OK\r\nVA", trailing partial line
					// included.
					while (ns.DataAvailable) {
						count = ns.Read(buffer, 0, buffer.Length);
						readString += System.Text.Encoding.ASCII.GetString(buffer, 0, count);
						if (readString.Contains("\r\n")) {
							receiver(this, readString);
							readString = "";
						}
					}
					Thread.Sleep(200);
				} catch (Exception ex) {
					Global.debug(ex);
				}
			}
		}

		/// <summary>
		/// Runs a one-shot session with no reader and no reconnect. It returns false if the login
		/// or the write fails, and always closes after a login.
		/// </summary>
		public static bool Send(String Command, String Url, String User = "seldarel", String Password = "admin")
		{
			bool OK = false;
			Class_Telnet telnet = new Class_Telnet();
			try {
				telnet.Connect(Url, User, Password);
			} catch (Exception ex) {
				Global.debug(ex);
				return false;
			}
			if (telnet.Send(Command)) OK = true;
			telnet.Close();
			return OK;
		}

		public bool Connect(String Url, out String errTxt, String User = "seldarel", String Password = "admin")
		{
			// This resets the poll, which runs again only with reconnect.
			checkConnection.Change(Timeout.Infinite, Timeout.Infinite);
			if (reconnect) checkConnection.Change(15000, 15000);
			errTxt = "";
			try {
				Connect(Url, User, Password);
			} catch (Exception ex) {
				errTxt = ex.Message;
				Global.debug(ex);
				return false;
			}
			if (receiver != null) {
				// A new reader starts only when none is alive, which avoids two threads reading
				// the same stream.
				if (telnetReader == null || !telnetReader.IsAlive) {
					telnetReader = new Thread(readTelnet);
					telnetReader.Name = Url + " TelnetReader";
					telnetReader.Start();
				}
			}
			// Connected probes the socket, so this reflects the link and not just a passed login.
			return Connected;
		}

		private ConnectionState eventState
		{
			get {
				return _connState;
			}
			set {
				// Handlers run before the field updates, on whichever thread sets the state, which
				// can be the caller or the timer.
				if (_connectionStateChanged != null && _connState != value) _connectionStateChanged(this, value);
				_connState = value;
			}
		}

		private void Connect(String Url, String User = "seldarel", String Password = "admin")
		{
			// Each failed attempt closes the socket and reports Closed. The third failure
			// rethrows.
			int RetryCount = 3;
			mUrl = Url;
			mUser = User;
			mPassword = Password;
			while (RetryCount-- > 0) {
				byte[] buffer = new byte[1024];
				String strInput = String.Empty;
				try {
					eventState = ConnectionState.Connecting;
					Global.debug("Telnet: Connecting to " + mUrl);
					tc = new TcpClient();
					// The connect waits at most 5 seconds. A timeout closes the client and throws,
					// which counts as a failed attempt.
					IAsyncResult result = tc.BeginConnect(mUrl, 23, null, null);
					using (System.Threading.WaitHandle waitHandle = result.AsyncWaitHandle) {
						if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false)) {
							tc.Close();
							throw new SocketException(10060);
						}
						tc.EndConnect(result);
					}
					// A read with no reply within 2.5 seconds throws and fails the attempt.
					tc.ReceiveTimeout = 2500;
					tc.SendTimeout = 2500;
					ns = tc.GetStream();

					if (tc == null || !tc.Connected || ns == null || !ns.CanWrite || !ns.CanRead) throw new Exception("NetworkStream conditions failure");

					// Each prompt check uses one Read, so a prompt split across two packets fails
					// the attempt. The one-second sleeps give the server time to answer before
					// reading.
					int count = ns.Read(buffer, 0, buffer.Length);
					strInput = System.Text.Encoding.ASCII.GetString(buffer, 0, count);
					Global.debug("Telnet responseoutput: " + strInput);
					if (!strInput.Contains("Login")) throw new Exception("Login expected");
					byte[] input = System.Text.Encoding.ASCII.GetBytes(User + "\r\n");
					ns.Write(input, 0, input.Length);
					Thread.Sleep(1000);
					count = ns.Read(buffer, 0, buffer.Length);
					strInput = System.Text.Encoding.ASCII.GetString(buffer, 0, count);
					Global.debug("Telnet responseoutput: " + strInput);
					if (!strInput.Contains("Password")) throw new Exception("Password expected");
					input = new byte[] { 255, 252, 45 };
					ns.Write(input, 0, input.Length);
					input = System.Text.Encoding.ASCII.GetBytes(Password + "\r\n");
					ns.Write(input, 0, input.Length);
					Thread.Sleep(1000);
					count = ns.Read(buffer, 0, buffer.Length);
					strInput = System.Text.Encoding.ASCII.GetString(buffer, 0, count);
					Global.debug("Telnet responseoutput: " + strInput);
					if (!strInput.Contains("Logged in successfully")) throw new Exception("Login not successfully");

					// A failed attempt before this one closed the session and stopped the poll; this
					// login opens it again, so that its reader runs and a later drop is seen.
					Break = false;
					if (reconnect) checkConnection.Change(15000, 15000);
					eventState = ConnectionState.Connected;
				} catch (Exception ex) {
					Global.debug(ex);
					// Close sets Break and stops the timer, which the final-attempt branch undoes
					// for reconnect.
					Close();
					if (RetryCount == 0) {
						// With reconnect on, the poll tries again later.
						if (reconnect) {
							Break = false;
							checkConnection.Change(15000, 15000);
						}
						throw ex;
					}
					continue;
				}
				break;
			}
		}

		public String Url {
			get {
				return mUrl;
			}
		}

		public bool Send(String Command)
		{
			// Connected also probes the socket, so a dead link returns false before writing.
			if (!this.Connected || !ns.CanWrite || !ns.CanRead) return false;
			byte[] input = System.Text.Encoding.ASCII.GetBytes(Command + "\r\n");
			Global.debug("Telnet: Send " + Command);
			try {
				ns.Write(input, 0, input.Length);
			} catch (Exception ex) {
				Global.debug(ex);
				return false;
			}
			return true;
		}

		public bool Connected {
			get {
				try {
					if (_connState != ConnectionState.Connected || tc == null || !tc.Connected || ns == null) return false;

					// The zero-byte write forces the socket to notice a drop, so tc.Connected
					// below is current. Its exception is ignored on purpose.
					try { ns.Write(new Byte[0], 0, 0); }
					catch { }

					return tc.Connected;
				}
				catch { }
				return false;
			}
		}

		public void Close()
		{
			// Setting Break first makes the reader leave its loop. The poll tick clears Break
			// again after its own Close, so reconnecting can go on.
			Break = true;
			checkConnection.Change(Timeout.Infinite, Timeout.Infinite);
			try {
				if (ns != null) ns.Close();
			}
			catch (Exception ex) {
				Global.debug(ex);
			}
			try {
				if (tc != null) tc.Close();
			}
			catch (Exception ex) {
				Global.debug(ex);
			}
			eventState = ConnectionState.Closed;
		}
	}
}

/*
 * Exercises Class_Telnet against the console device process that Device starts with a user name
 * and password. Covers the static one-shot Send, sessions with a wrong and a right password, and
 * Close followed by Connect on the same session. Also covers sessions built with the fourth
 * constructor argument true, which log in again once a device comes back or first appears. Answers
 * arrive through the receiver callback, so each test collects them in a locked list and polls with
 * Device.Eventually.
 */
using System.Collections.Generic;
using System.Linq;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    /// <summary>
    /// Against the console-device stand-in on 127.0.0.1 port 23.
    /// </summary>
    [Collection("Main window")]
    public class TelnetTests
    {
        [Fact]
        public void Send_logs_in_and_delivers_one_command()
        {
            using (var device = new Device(null, "console", "seldarel", "admin"))
            {
                // The failure message carries the device's output lines.
                Assert.True(Class_Telnet.Send("status", "127.0.0.1"), string.Join("\n", device.Output));
                device.WaitFor("command: status");
            }
        }

        [Fact]
        public void Session_passes_answers_to_its_receiver_and_a_wrong_password_opens_none()
        {
            using (var device = new Device(null, "console", "service", "secret"))
            {
                string error;
                var bad = new Class_Telnet("127.0.0.1", out error, null, false, "service", "wrong");
                Assert.Equal("Login not successfully", error);
                Assert.False(bad.Connected);

                var answers = new List<string>();
                var states = new List<Class_Telnet.ConnectionState>();
                // The callback locks answers, and the test thread reads the list under the same
                // lock while polling.
                var session = new Class_Telnet("127.0.0.1", out error, (sender, text) => { lock (answers) answers.Add(text); }, false, "service", "secret");
                session.connectionStateChanged += (sender, state) => states.Add(state);
                Assert.Equal("", error);
                Assert.True(session.Send("version"));
                Assert.True(Device.Eventually(() => { lock (answers) return answers.Any(a => a.Contains("OK version\r\n")); }));
                session.Close();
                // Close raises connectionStateChanged exactly once, with Closed.
                Assert.Equal(new[] { Class_Telnet.ConnectionState.Closed }, states.ToArray());

                // Connected again after Close, the session passes answers on again.
                Assert.True(session.Connect("127.0.0.1", out error, "service", "secret"));
                Assert.True(session.Send("again"));
                Assert.True(Device.Eventually(() => { lock (answers) return answers.Any(a => a.Contains("OK again\r\n")); }));
                session.Close();
            }
        }

        [Fact]
        public void Dropped_session_logs_in_again_with_its_own_credentials()
        {
            var answers = new List<string>();
            string error;
            Class_Telnet session;
            // The device is disposed as soon as the session is built, so the session outlives it.
            using (new Device(null, "console", "service", "secret"))
                session = new Class_Telnet("127.0.0.1", out error, (sender, text) => { lock (answers) answers.Add(text); }, true, "service", "secret");
            try
            {
                // The stand-in is gone: a write finds the link dropped.
                Assert.True(Device.Eventually(() => !session.Send("lost")));
                using (var device = new Device(null, "console", "service", "secret"))
                {
                    // The session logs in again by itself; the wait allows up to 75 seconds for
                    // that.
                    device.WaitFor("logged in: service", 75);
                    Assert.True(Device.Eventually(() => session.Connected));
                    Assert.True(session.Send("back"));
                    Assert.True(Device.Eventually(() => { lock (answers) return answers.Any(a => a.Contains("OK back")); }));
                }
            }
            finally
            {
                // Close in finally ends the session even when an assertion fails, so it does not
                // log in to devices that later tests start.
                session.Close();
            }
        }

        [Fact]
        public void Session_started_before_its_device_logs_in_once_the_device_is_there()
        {
            var answers = new List<string>();
            string error;
            var session = new Class_Telnet("127.0.0.1", out error, (sender, text) => { lock (answers) answers.Add(text); }, true, "service", "secret");
            try
            {
                // No device is listening yet, so the constructor reports an error, but the session
                // still connects once a device appears.
                Assert.NotEqual("", error);
                using (var device = new Device(null, "console", "service", "secret"))
                {
                    device.WaitFor("logged in: service", 75);
                    Assert.True(Device.Eventually(() => session.Connected));
                    Assert.True(session.Send("first"));
                    Assert.True(Device.Eventually(() => { lock (answers) return answers.Any(a => a.Contains("OK first")); }));
                }
            }
            finally
            {
                session.Close();
            }
        }
    }
}

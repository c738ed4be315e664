using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace AlnoNex.Tests
{
    /// <summary>
    /// A device stand-in from stubs/, on the far end of a socat pseudo-terminal pair whose near end
    /// is Port (none for the console device); its output lines are kept.
    /// </summary>
    sealed class Device : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        public readonly string Port;
        private readonly Process socat, stub;
        private readonly string far;
        private readonly List<string> output = new List<string>();

        public Device(string port, string kind, params string[] args)
        {
            Port = port;
            if (port != null)
            {
                File.Delete(port);
                far = Path.Combine(Path.GetTempPath(), "stub-" + Guid.NewGuid().ToString("N"));
                socat = Start("socat", "pty,link=" + port + ",raw,echo=0 pty,link=" + far + ",raw,echo=0", false);
                for (int i = 0; i < 50 && !(File.Exists(port) && File.Exists(far)); i++)
                    Thread.Sleep(100);
            }
            if (kind == null)
                return;
            var stubArgs = new[] { Path.Combine(Root, "stubs", "bin", "Debug", "net48", "Stubs.exe"), kind }.Concat(far == null ? args : new[] { far }.Concat(args));
            stub = Start("mono", string.Join(" ", stubArgs), true);
            WaitFor(kind + " on");
        }

        private Process Start(string file, string arguments, bool redirect)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = redirect, RedirectStandardOutput = redirect };
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs", "ptyshim.so");
            Process process = Process.Start(info);
            if (redirect)
            {
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
                process.BeginOutputReadLine();
            }
            return process;
        }

        /// <summary>
        /// A line on the stand-in's input, e.g. "go" or "place 1.234.567".
        /// </summary>
        public void Send(string line)
        {
            stub.StandardInput.WriteLine(line);
        }

        public string[] Output
        {
            get { lock (output) return output.ToArray(); }
        }

        /// <summary>
        /// The first output line that contains text, waiting up to the given seconds.
        /// </summary>
        public string WaitFor(string text, int seconds = 15)
        {
            string line = null;
            if (Eventually(() => (line = Output.FirstOrDefault(l => l.Contains(text))) != null, seconds))
                return line;
            throw new TimeoutException("stand-in never wrote \"" + text + "\"; it wrote:\n" + string.Join("\n", Output));
        }

        public void Dispose()
        {
            foreach (Process process in new[] { stub, socat })
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            // Killed, socat leaves its links behind.
            if (Port != null)
            {
                File.Delete(Port);
                File.Delete(far);
            }
        }

        /// <summary>
        /// A hex file of count data records and the end record, CR LF lines; bad spoils one checksum.
        /// </summary>
        public static string HexFile(int count, bool bad = false)
        {
            Func<int, byte[], byte, string> record = (address, data, type) =>
            {
                byte[] bytes = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
                return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + ((byte)-bytes.Sum(b => b)).ToString("X2");
            };
            string[] lines = Enumerable.Range(0, count).Select(i => record(i * 16, Enumerable.Range(i, 16).Select(b => (byte)b).ToArray(), 0)).Concat(new[] { record(0, new byte[0], 1) }).ToArray();
            if (bad)
                lines[count / 2] = lines[count / 2].Substring(0, lines[count / 2].Length - 2) + "00";
            string file = Path.Combine(Path.GetTempPath(), "TTR_" + Guid.NewGuid().ToString("N") + ".hex");
            File.WriteAllText(file, string.Join("\r\n", lines) + "\r\n");
            return file;
        }

        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "AlnoNex.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>
        /// Waits up to the given seconds for condition, then reports whether it holds.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int seconds = 15)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }
}

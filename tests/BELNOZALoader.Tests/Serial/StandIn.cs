/*
 * Starts module_standin.py under python3 and reads the port name from the first line of its
 * standard output. Closing its standard input ends the run, and the rest of its output is then
 * parsed as a JSON report. LoadRun sets up a FirmwareLoader and records every event it raises, and
 * Go runs a load on a background thread with a two-minute limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using SerialLib;
using VelveNix;
using Xunit;

namespace BELNOZALoader.Tests {
    /// <summary>
    /// Runs stubs/module_standin.py on a pseudo-terminal and reads back what it received.
    /// </summary>
    sealed class StandIn : IDisposable {
        private readonly Process process;
        public readonly string PortName;
        /// <summary>
        /// Stays at its default value until Finish parses the report, so Load, Memory and Numbers
        /// only work after Finish.
        /// </summary>
        public JsonElement Report;

        public StandIn(string module, string state, params string[] options) {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            ProcessStartInfo start = new ProcessStartInfo("python3") {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string a in new[] { Path.Combine(root, "stubs", "module_standin.py"), module, state }.Concat(options)) {
                start.ArgumentList.Add(a);
            }
            process = Process.Start(start);
            // Blocks until the script prints the port name.
            PortName = process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Ends the stand-in and keeps its report.
        /// </summary>
        public JsonElement Finish() {
            // Closing standard input is the signal that ends the script's run.
            process.StandardInput.Close();
            // The report is read to the end before WaitForExit.
            Report = JsonDocument.Parse(process.StandardOutput.ReadToEnd()).RootElement;
            process.WaitForExit();
            return Report;
        }

        public byte[] Load(string key) {
            // Loads are keyed by address in hex and hold hex text, for example "8008000".
            return Convert.FromHexString(Report.GetProperty("loads").GetProperty(key).GetString());
        }

        public byte[] Memory(long address, int length) {
            foreach (JsonElement segment in Report.GetProperty("memory").EnumerateArray()) {
                long start = segment[0].GetInt64();
                byte[] data = Convert.FromHexString(segment[1].GetString());
                // A segment matches only if it holds the whole range. For a segment at 0x08000000
                // with 0x1100 bytes, Memory(0x08000000, 0x1100) returns all of it.
                // Memory(0x08000000, 0x1101) matches no segment, and if none matches the result is
                // null.
                if (start <= address && address + length <= start + data.Length) {
                    return data.Skip((int)(address - start)).Take(length).ToArray();
                }
            }
            return null;
        }

        public long[] Numbers(string name) {
            return Report.GetProperty(name).EnumerateArray().Select(e => e.GetInt64()).ToArray();
        }

        public void Dispose() {
            // Kills the process only if it is still running, as after a test that never called
            // Finish.
            if (!process.HasExited) process.Kill();
        }
    }

    /// <summary>
    /// A loader set up as MainWindow.bt_load_Click sets it up, with what its events reported.
    /// </summary>
    class LoadRun {
        public readonly List<string> Statuses = new List<string>();
        public readonly List<string> Failures = new List<string>();
        /// <summary>
        /// -1 until FirmwareDownloadStart fires, and each later start overwrites it.
        /// </summary>
        public int Total = -1;
        public int Progress;
        public bool Synchronizing;
        public bool Stopped;
        public readonly FirmwareLoader Loader;

        public LoadRun(FirmwareLoader fwl, string cbzFileName, string port, LoadingMode mode, bool erase, bool maximize) {
            Loader = fwl;
            fwl.LoadMode = mode;
            fwl.Synchronizing += (s, e) => Synchronizing = true;
            fwl.CbzFileName = cbzFileName;
            // The port name is the only setting given here, and the loader sets the rest.
            fwl.SerialSettings = new SerialSettings(new SerialSettings(port));
            fwl.MaximizeLoadSpeed = maximize;
            fwl.EraseFlashMemory = erase;
            fwl.FirmwareDownloadStart += (s, e) => Total = e.fwSize;
            fwl.FirmwareDownloadStop += (s, e) => Stopped = true;
            fwl.FirmwareDownloading += (s, e) => Progress += e.stepSize;
            fwl.FirmwareDownloadStatus += (s, e) => {
                Statuses.Add(e.statusMsg);
                // Failures holds only FAILED messages, and they also stay in Statuses in order.
                if (e.smode == StatusMode.FAILED) Failures.Add(e.statusMsg);
            };
        }

        /// <summary>
        /// Runs the load on a thread of its own, as MainWindow does, and fails when it hangs.
        /// </summary>
        public void Go(Action load) {
            Thread thread = new Thread(() => load());
            // As a background thread, a hung load does not keep the test process alive after Join
            // times out.
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the load did not end");
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GuestMobileApp.Server;

namespace GuestMobileApp.Tests
{
    /// <summary>
    /// The app as a user runs it: stubs/Device started against an in-process stubs/Server, driven by the device's commands.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        /// <summary>
        /// Lazy gives one server start for the whole test run, shared by every phone, and its
        /// default thread-safety mode means tests running in parallel still start it only once.
        /// </summary>
        private static readonly Lazy<Task<string>> server = new Lazy<Task<string>>(() => GuestServer.StartAsync());
        private readonly Process process;

        /// <summary>
        /// Blocks until the server has started; the value is its address, which goes to each device
        /// and prefixes every test URL.
        /// </summary>
        public static string Server => server.Value.GetAwaiter().GetResult();

        private readonly StringBuilder log = new StringBuilder();

        public string Data { get; }
        public string Screen { get; private set; }
        /// <summary>What the device has written to stderr so far (the app's logs).</summary>
        public string Log { get { lock (log) return log.ToString(); } }

        public Phone(string data = null, string location = null, string server = null)
        {
            // A new temp directory per phone unless one is passed; passing an earlier phone's Data
            // reopens that phone's saved state.
            Data = data ?? Path.Combine(Path.GetTempPath(), "guestapp-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(Data);
            if (location != null)
            {
                start.ArgumentList.Add("--location");
                start.ArgumentList.Add(location);
            }
            // An explicit server overrides the shared one.
            start.Environment["GUESTAPP_SERVER"] = server ?? Server;
            process = Process.Start(start);
            // The handler runs on another thread, so appends and reads of the log share its lock;
            // draining stderr keeps the device from blocking on a full pipe.
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            // The device prints a screen at start; reading it here keeps stdout in step, so each
            // Do returns the screen its own command produced.
            Screen = ReadScreen();
        }

        /// <summary>
        /// A fresh phone through the first run to the home page: the tutorial, the login page (skipped, or signed in with
        /// email and password), store number <paramref name="store"/> of those found for <paramref name="place"/>, and the
        /// notification set-up for <paramref name="gender"/>.
        /// </summary>
        public static Phone Onboarded(string place = "Chicago", int store = 0, string gender = "Women", bool notify = false,
            string email = null, string password = null, string location = null)
        {
            var phone = new Phone(location: location);
            phone.Do("tap \"GOT IT\"");
            if (email == null)
            {
                phone.Do("tap Skip");
            }
            else
            {
                phone.Do("type EmailEntry " + email);
                phone.Do("type PasswordEntry " + password);
            }
            phone.Do("type SearchBar " + place);
            phone.Do("pick LocationView 0");
            Xunit.Assert.Contains("SetupNotificationsPage", phone.Do("pick LocationView " + store));
            phone.Do("tap " + gender);
            Xunit.Assert.Contains("(HomePage)", phone.Do(notify ? "tap \"Yeah, notify me!\"" : "tap \"No, thanks.\""));
            return phone;
        }

        /// <summary>The guest id, as the app hands it to AppCenter.</summary>
        public string GuestId()
        {
            // Polls up to 50 times, 100 ms apart (about 5 s), since stderr arrives asynchronously;
            // the last match wins, so a later sign-in's id replaces an earlier one.
            for (int i = 0; i < 50; i++)
            {
                var ids = Regex.Matches(Log, @"\[AppCenter\] user ([0-9a-f]+)");
                if (ids.Count > 0) return ids[ids.Count - 1].Groups[1].Value;
                Thread.Sleep(100);
            }
            throw new Exception("No guest id in the device log:\n" + Log);
        }

        /// <summary>Runs one command and returns the screen that follows it.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            Screen = ReadScreen();
            return Screen;
        }

        private string ReadScreen()
        {
            var screen = new StringBuilder();
            var read = Task.Run(() =>
            {
                string line;
                // A screen ends at a "----" line, or at end of stream if the device exits.
                while ((line = process.StandardOutput.ReadLine()) != null && line != "----")
                {
                    screen.AppendLine(line);
                }
            });
            if (!read.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The device printed no screen:\n" + screen);
            }
            return screen.ToString();
        }

        public void Dispose()
        {
            try
            {
                // Asks the device to quit and gives it 5 s before killing its process tree; if
                // writing fails, it is killed at once.
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(5000)) process.Kill(true);
            }
            catch (Exception)
            {
                process.Kill(true);
            }
            process.Dispose();
        }
    }
}

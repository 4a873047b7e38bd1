using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using BriveVo.VSPlugin;
using NUnit.Framework;

namespace BriveVo.Tests
{
    // TestHost: the programs that the tests start, and the add-in's windows as a user drives them
    public class TestHost
    {
        public static string TestDirectory
        {
            get { return TestContext.CurrentContext.TestDirectory; }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; it is released again so the caller can bind
            // it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // starts a program and waits for a line of its output that holds the awaited text
        public static Process Start(string file, string arguments, string awaited)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);

            ManualResetEvent seen = new ManualResetEvent(false);
            process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
            {
                if (e.Data != null && e.Data.Contains(awaited))
                {
                    seen.Set();
                }
            };
            // Reading starts after the handler is attached, so no early line is missed, and it
            // keeps going after Start returns, so the program never stalls on a full output pipe.
            process.BeginOutputReadLine();
            // On a timeout the program is killed, so a failed test leaves nothing running.
            if (!seen.WaitOne(60000))
            {
                process.Kill();
                Assert.Fail(String.Format("'{0}' never came from {1} {2}", awaited, file, arguments));
            }
            return process;
        }

        // the ExtremePlanner stand-in, as the solution builds it
        public static Process StartService(int port)
        {
            string configuration = Path.GetFileName(Path.GetDirectoryName(TestDirectory));
            string service = Path.Combine(TestDirectory, String.Format("../../../../stubs/ExtremePlanner/bin/{0}/net10.0/ExtremePlanner.dll", configuration));
            return Start("dotnet", String.Format("\"{0}\" --urls http://127.0.0.1:{1}", service, port), "Now listening on");
        }

        // installs the add-in as the README says, in a home folder of its own; returns its .AddIn file
        public static string Install(string installerFolder)
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // On Unix the backslash is an ordinary character, so this is one folder named "Visual
            // Studio 2005\Addins".
            string addInFile = Path.Combine(home, @"Visual Studio 2005\Addins/TaldaRio.AddIn");
            Directory.CreateDirectory(Path.GetDirectoryName(addInFile));
            File.Copy(Path.Combine(TestDirectory, "TaldaRio.AddIn"), addInFile);

            // installutil takes a path that starts with '/' for an option, so it is run in the installer's folder
            ProcessStartInfo info = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe AddInInstaller.dll");
            info.WorkingDirectory = installerFolder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Each install gets a HOME of its own, so installs never see each other's .AddIn file.
            info.EnvironmentVariables["HOME"] = home;
            Process installUtil = Process.Start(info);
            // The output is read to its end before waiting, so the installer cannot block on a
            // full pipe; it becomes the message if the exit code is not 0.
            string output = installUtil.StandardOutput.ReadToEnd();
            installUtil.WaitForExit();
            Assert.AreEqual(0, installUtil.ExitCode, output);
            return addInFile;
        }

        // runs the window's messages until done says so
        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.That(DateTime.Now < end, "timed out");
                // DoEvents runs queued messages, among them the Dialogs timer's ticks; past 30
                // seconds the test fails.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Find<T>(Control control, string name) where T : Control
        {
            // The first match at any depth; a name that is not found throws.
            return (T)control.Controls.Find(name, true)[0];
        }
    }

    // Dialogs: answers the add-in's modal boxes from a timer, so that none of them hangs a test
    public class Dialogs : IDisposable
    {
        // what the Configure dialog is given before OK; no password leaves the dialog's placeholder, no URL the stored one
        public string ServiceUrl;
        public string Username;
        public string Password;

        // the text of each message box, closed as it opens
        public List<string> Messages = new List<string>();

        /// <summary>
        /// A Windows Forms timer ticks on the window thread, so it may touch forms, and it keeps
        /// ticking inside a modal dialog's own loop.
        /// </summary>
        private System.Windows.Forms.Timer _Timer = new System.Windows.Forms.Timer();

        public Dialogs()
        {
            _Timer.Interval = 50;
            _Timer.Tick += new EventHandler(Answer);
            _Timer.Start();
        }

        private void Answer(object sender, EventArgs e)
        {
            // Closing a form changes OpenForms, so the loop runs over a copy.
            Form[] forms = new Form[Application.OpenForms.Count];
            ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
            foreach (Form form in forms)
            {
                ConfigureForm configure = form as ConfigureForm;
                if (configure != null)
                {
                    if (ServiceUrl != null)
                    {
                        configure.ServiceUrl = ServiceUrl;
                    }
                    configure.Username = Username;
                    if (Password != null)
                    {
                        configure.Password = Password;
                    }
                    // The accept button is OK, so this closes the dialog with the values set
                    // above.
                    configure.AcceptButton.PerformClick();
                }
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    // A message box is found by its type name and its text read from the private
                    // field msgbox_text; a message box that is not such a form is left open.
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                }
            }
        }

        public void Dispose()
        {
            _Timer.Dispose();
        }
    }
}

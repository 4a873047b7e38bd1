using System;
using System.Diagnostics;
using System.IO;

using BriveVo.VSPlugin;
using NUnit.Framework;

namespace BriveVo.Tests
{
    [TestFixture]
    public class DevEnvTests
    {
        [Test]
        public void TheInstalledAddInOpensItsToolWindowAndWritesToItsOutputPane()
        {
            string addInFile = TestHost.Install(TestHost.TestDirectory);

            // a service URL that answers nothing makes the tool window write an error when it loads
            RegistryConfig.SetValue("ServiceUrl", String.Format("http://127.0.0.1:{0}/", TestHost.FreePort()));

            // Start returns only once DevEnv prints the add-in's error line, so reaching Kill
            // shows the tool window loaded and wrote to its output pane.
            Process devEnv = TestHost.Start("mono", String.Format("\"{0}\" \"{1}\"", Path.Combine(TestHost.TestDirectory, "DevEnv.exe"), addInFile),
                "ExtremePlanner: Error while requesting");
            devEnv.Kill();
        }
    }
}

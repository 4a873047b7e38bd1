/*
 * Checks the installer through TestHost.Install, which runs installutil in a chosen folder with a
 * home folder of its own. With the add-in DLL beside the installer, its path must be written into
 * the .AddIn file; without it, the file must stay as shipped. It also checks that a setting
 * written through RegistryConfig reads back through Installer1, and that a name never stored gives
 * null.
 */
using System;
using System.IO;

using AddInInstaller;
using BriveVo.VSPlugin;
using Microsoft.Win32;
using NUnit.Framework;

namespace BriveVo.Tests
{
    [TestFixture]
    public class InstallerTests
    {
        [Test]
        public void InstallPutsThePathOfTheAddInIntoTheAddInFile()
        {
            string addInFile = TestHost.Install(TestHost.TestDirectory);

            StringAssert.Contains(String.Format("<Assembly>{0}</Assembly>", Path.Combine(TestHost.TestDirectory, "BriveVo.VSPlugin.dll")), File.ReadAllText(addInFile));
        }

        [Test]
        public void InstallWithoutTheAddInDllLeavesTheAddInFileAlone()
        {
            // A fresh temp folder that holds only AddInInstaller.dll, so the installer finds no
            // BriveVo.VSPlugin.dll next to it.
            string installerFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(installerFolder);
            File.Copy(Path.Combine(TestHost.TestDirectory, "AddInInstaller.dll"), Path.Combine(installerFolder, "AddInInstaller.dll"));

            string addInFile = TestHost.Install(installerFolder);

            Assert.AreEqual(File.ReadAllText(Path.Combine(TestHost.TestDirectory, "TaldaRio.AddIn")), File.ReadAllText(addInFile));
        }

        [Test]
        public void SettingsStoredByTheAddInReadBackThroughTheInstaller()
        {
            RegistryConfig.SetValue("TaskDisplay", "My Tasks Only");

            Assert.AreEqual("My Tasks Only", Installer1.GetValue(Registry.CurrentUser, Installer1.REG_KEY, "TaskDisplay"));
            Assert.IsNull(Installer1.GetValue(Registry.CurrentUser, Installer1.REG_KEY, "NeverStored"));
        }
    }
}

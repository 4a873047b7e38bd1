using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace AddInInstaller
{
	/// <summary>
	/// Summary description for Installer1.
	/// </summary>
	[RunInstaller(true)]
	public class Installer1 : System.Configuration.Install.Installer
	{
		public const string REG_KEY = @"Software\TaldaRio\VS2005Plugin";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Installer1()
		{
			InitializeComponent();

			// The addin file is patched only after the base install has finished.
			AfterInstall += new InstallEventHandler(this.Installer1_AfterInstall);
		}

		public static string GetValue(RegistryKey root, string path, string key)
		{
			// CreateSubKey creates the key when it is missing, so even reading a value leaves that
			// key in the registry.
			RegistryKey rk=root.CreateSubKey(path);

			try
			{
				if(rk!=null&&key!=null)
				{
					object o=rk.GetValue(key);

					if(o!=null)
					{
						return o.ToString();
					}
				}
				return null;
			}
			catch(Exception)
			{
				// Any failure gives null, just like a null key name or a missing value, so callers
				// cannot tell an error from an absent value.
				return null;
			}
			finally
			{
				if(rk != null)
				{
					rk.Close();
				}
			}
		}

		/// <summary>
		/// This methods changes the location of the xmplive plugin dll in the addin file.
		/// Note, that in this version of the plugin, the addin MUST be located in the "My Documents\Visual Studio 2005\Addins" folder.
		/// </summary>
		private void Installer1_AfterInstall(object sender, InstallEventArgs e)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();					

			// Let's find the addin file
			string addinfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),@"Visual Studio 2005\Addins");
			DirectoryInfo dir = new DirectoryInfo(addinfolder);
			// With no Addins folder or no plugin dll, nothing is changed and the method just
			// returns.
			if(!dir.Exists) return;

			// Let's find our dll.
			// The dll is assumed to be located in the same folder as the installer dll.
			string dllpath = Path.Combine(Path.GetDirectoryName(assembly.Location),"BriveVo.VSPlugin.dll");
			FileInfo fi = new FileInfo(dllpath);
			if(!fi.Exists) return;

			// Ok. Now it's time to find the addin file. 
			string addinfile = Path.Combine(addinfolder,@"TaldaRio.AddIn");

			// Let's open and read out the addin file:
			StreamReader reader = new StreamReader(addinfile);
			string addincontent = reader.ReadToEnd();
			reader.Close();
			
			// Ok. We have a string, so let's fill out the blanks:
			addincontent = addincontent.Replace(@"[DLLPATH]",dllpath);
			
			// Now, let's write out the file:
			StreamWriter writer = new StreamWriter(addinfile);
			// This overwrites the file with every [DLLPATH] replaced, so a later run finds no
			// placeholder and keeps the old path.
			writer.Write(addincontent);
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}

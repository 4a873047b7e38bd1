/*
 * Reads and writes the add-in's string settings under HKEY_CURRENT_USER at the installer's
 * REG_KEY. Reads go through Installer1.GetValue, and writes create the key if it is absent and
 * close it even when SetValue throws.
 */
using System;
using Microsoft.Win32;

using AddInInstaller;

namespace BriveVo.VSPlugin
{
    // RegistryConfig: the add-in's settings, kept under HKEY_CURRENT_USER in the installer's REG_KEY
    public class RegistryConfig
    {
        public static string GetValue(string name)
        {
            return Installer1.GetValue(Registry.CurrentUser, Installer1.REG_KEY, name);
        }

        public static void SetValue(string name, string value)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(Installer1.REG_KEY);
            try
            {
                rk.SetValue(name, value);
            }
            finally
            {
                rk.Close();
            }
        }
    }
}

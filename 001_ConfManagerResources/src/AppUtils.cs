/*
 * Writes a server path into the machine-wide registry under Software\InterfaceSSH, creating that
 * key when it is absent; it needs write access to HKEY_LOCAL_MACHINE.
 */
using System;
using Microsoft.Win32;

namespace ConfManagerResources
{
    public static class AppUtils
    {
        public static void Xx(string serverPath)
        {
            RegistryKey localMachine = Registry.LocalMachine.OpenSubKey("Software", true);
            if (localMachine == null)
                throw new Exception("Registry.LocalMachine.OpenSubKey(Software) ERROR");
            using (localMachine)
            {
                RegistryKey key = localMachine.OpenSubKey("InterfaceSSH", true);
                // OpenSubKey returns null for a missing key, so the key is created only in that
                // case.
                if (key == null) key = localMachine.CreateSubKey("InterfaceSSH");
                if (key == null) throw new Exception("Registry CreateSubKey ERROR");
                using (key)
                {
                    key.SetValue("ServerPath", serverPath);
                    // Flush pushes the value to the registry before both keys are disposed.
                    key.Flush();
                }
            }
        }
    }
}

using System;
using System.IO;
using Microsoft.Win32;

namespace Suite.Tests
{
    /// <summary>
    /// Puts the Mono registry of this test process in a folder of its own (before its first use) and
    /// writes the machine identity that the function-key service keeps.
    /// </summary>
    public static class TestRegistry
    {
        static TestRegistry()
        {
            string folder = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
        }

        public static void Identity(string model, string chipset, string cpuName, string fullCpuName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\PELRAVEL\WMIHookBtnFn"))
            {
                key.SetValue("ModelName", model);
                key.SetValue("ChipSetInfo", chipset);
                key.SetValue("CpuName", cpuName);
                key.SetValue("FullCpuName", fullCpuName);
            }
        }
    }
}

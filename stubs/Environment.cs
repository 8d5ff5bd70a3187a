// Stand-in for the Windows machine environment, compiled in off Windows only. Mono ignores
// machine-scope variables and has no Common Files (x86) folder there, so Program's own
// Environment calls bind to this class instead: machine values are kept where Windows keeps
// them, in HKLM, through Mono's registry.
using Microsoft.Win32;
using System;


namespace SetEnvironmentVariable
{
    static class Environment
    {
        const string strMachineEnvironmentKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";

        public static bool Is64BitOperatingSystem
        {
            get { return System.Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// Program asks only for CommonProgramFilesX86, which Windows also sets as the variable
        /// CommonProgramFiles(x86).
        /// </summary>
        public static string GetFolderPath(System.Environment.SpecialFolder folder)
        {
            return System.Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
        }

        /// <summary>
        /// Program asks only for the Machine target.
        /// </summary>
        public static string GetEnvironmentVariable(string strEnvVariable, EnvironmentVariableTarget target)
        {
            return (string)Registry.GetValue(strMachineEnvironmentKey, strEnvVariable, null);
        }

        public static void SetEnvironmentVariable(string strEnvVariable, string strEnvTarget, EnvironmentVariableTarget target)
        {
            // Creates the key when it is absent.
            Registry.SetValue(strMachineEnvironmentKey, strEnvVariable, strEnvTarget);
        }
    }
}

/*
 * Sets machine-level environment variables according to the first command-line argument, which is
 * matched without regard to case. Main hands each keyword to its own helper. Some helpers take a
 * folder from the second argument, one reads a Java location from the local-machine registry, and
 * the Intel helpers build paths under the 32-bit common program files folder. Every write goes
 * through the shared SetEnvironmentVariable helper, which overwrites most variables but adds to
 * PATH only when the entry is not already there.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SetEnvironmentVariable
{
    class Program
    {
        static void Main(string[] args)
        {
            // The checks are independent, so an unknown keyword changes nothing. The aspencommon
            // and rabbitmq keywords also read a folder path from the second argument.
            if (args[0].ToLower() == "intelfortranx86")
            {
               SetEnvironmentVariable_intelfortranx86();
            }
            
            if (args[0].ToLower() == "intelfortranx64")
            {
                SetEnvironmentVariable_intelfortranx64();
            }

            if (args[0].ToLower() == "aspencommon64")
            {
                SetEnvironmentVariable_aspencommon64(args[1]);
            }

            if (args[0].ToLower() == "aspencommon86")
            {
                SetEnvironmentVariable_aspencommon86(args[1]);
            }

            if (args[0].ToLower() == "jrehome")
            {
                SetEnvironmentVariable_JREHOME();
            }

            if (args[0].ToLower() == "rabbitmq")
            {
                // A second argument of "C:\Data" becomes "C:\Data\aspenONE".
                SetEnvironmentVariable_RabbitMQ_Promv(args[1] + "\\aspenONE");
            }
        }

        static void SetEnvironmentVariable_RabbitMQ_Promv(String strEnvTarget)
        {
            SetEnvironmentVariable("RABBITMQ_CONFIG_FILE", strEnvTarget);
        }

        static void SetEnvironmentVariable_JREHOME()
        {
            String strEnvTarget;
            RegistryKey keySetup;

            // On a 64-bit system the 64-bit view is opened explicitly, so the key is read from the
            // native hive even when the process itself runs as 32-bit.
            if (Environment.Is64BitOperatingSystem)
            {
                keySetup = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                keySetup = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            }

            RegistryKey keySetupValueOnly = keySetup.OpenSubKey("SOFTWARE\\Belnelia\\Setup");
            // JRE_HOME is written only when both the key and its JavaLocation value exist.
            // Otherwise the variable is left as it was.
            if (keySetupValueOnly != null && keySetupValueOnly.GetValue("JavaLocation") != null)
            {
                strEnvTarget = keySetupValueOnly.GetValue("JavaLocation").ToString();
                SetEnvironmentVariable("JRE_HOME", strEnvTarget);
            }

            // The subkey is null when it is missing, so it is closed only if it was opened.
            keySetupValueOnly?.Close();
            keySetup.Close();
        }
        /// <summary>
        /// Adds the given folder to the machine PATH, skipping it if PATH already lists it.
        /// </summary>
        static void SetEnvironmentVariable_aspencommon86(string strEnvTarget)
        {
            SetEnvironmentVariable("PATH", strEnvTarget);
        }

        static void SetEnvironmentVariable_aspencommon64(string strEnvTarget)
        {
            SetEnvironmentVariable("PATH", strEnvTarget);
        }

        static void SetEnvironmentVariable_intelfortranx64()
        {
            string strEnvTarget = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFilesX86);

            if (!strEnvTarget.Last().Equals('\\'))
            {
                strEnvTarget += "\\";
            }

            SetEnvironmentVariable("INTEL_DEV_REDIST", strEnvTarget + "Intel\\Shared Libraries\\");
            // Reads the value back from machine scope, so the PATH entry is built from what was
            // actually stored.
            strEnvTarget = Environment.GetEnvironmentVariable("INTEL_DEV_REDIST", EnvironmentVariableTarget.Machine);

            if (!strEnvTarget.Last().Equals('\\'))
            {
                strEnvTarget += "\\";
            }

            // For "C:\Program Files (x86)" this adds "C:\Program Files (x86)\Intel\Shared
            // Libraries\redist\intel64_win\compiler\".
            SetEnvironmentVariable("PATH", strEnvTarget + "redist\\intel64_win\\compiler\\");
        }

        static void SetEnvironmentVariable_intelfortranx86()
        {
            string strEnvTarget = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFilesX86);

            if (!strEnvTarget.Last().Equals('\\'))
            {
                strEnvTarget += "\\";
            }

            SetEnvironmentVariable("INTEL_DEV_REDIST", strEnvTarget + "Intel\\Shared Libraries\\");
            strEnvTarget = Environment.GetEnvironmentVariable("INTEL_DEV_REDIST", EnvironmentVariableTarget.Machine);

            if (!strEnvTarget.Last().Equals('\\'))
            {
                strEnvTarget += "\\";
            }

            if(strEnvTarget.Last().Equals(';'))
            {
                strEnvTarget = strEnvTarget.Remove(strEnvTarget.Length-1, 1);
            }

            SetEnvironmentVariable("PATH", strEnvTarget + "redist\\ia32_win\\compiler\\");

        }

        static void SetEnvironmentVariable(string strEnvVariable, string strEnvTarget)
        {
            string strEnvOld = Environment.GetEnvironmentVariable(strEnvVariable, EnvironmentVariableTarget.Machine);

            // Variables other than PATH, and a PATH that is not yet set, are simply replaced by
            // the new value.
            if (null == strEnvOld || strEnvVariable.ToUpper() != "PATH")
            {
                Environment.SetEnvironmentVariable(strEnvVariable, strEnvTarget, EnvironmentVariableTarget.Machine);
            }
            else if(!strEnvOld.Split(';').Any(strEntry => strEntry.TrimEnd('\\').ToLower() == strEnvTarget.TrimEnd('\\').ToLower()))
            {
                // The new entry is appended only if no existing entry matches it once trailing
                // backslashes are trimmed and case is ignored. For example, with PATH "C:\A\;C:\B"
                // and the target "c:\a", PATH is left unchanged.
                Environment.SetEnvironmentVariable(strEnvVariable, strEnvOld + ";" + strEnvTarget, EnvironmentVariableTarget.Machine);
            }
        }
    }
}

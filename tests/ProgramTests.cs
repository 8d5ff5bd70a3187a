/*
 * Tests call the program's entry point through reflection and then read the machine values it
 * wrote back from the registry. The constructor runs before each test. It clears the environment
 * and setup keys so that no value is left over from an earlier run, and it sets the x86 common
 * files variable that strRedist is built from.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using Xunit;


namespace SetEnvironmentVariable.Tests
{
    // Runs the program's own entry point and reads the machine values back from the registry,
    // under the MONO_REGISTRY_PATH that the test command sets.
    public class ProgramTests
    {
        /// <summary>
        /// This path is relative to HKLM; Machine adds the hive name because Registry.GetValue
        /// needs a full key path.
        /// </summary>
        const string strMachineEnvironmentKey = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";
        const string strSetupKey = "SOFTWARE\\Belnelia\\Setup";
        const string strRedist = "C:\\Program Files (x86)\\Common Files\\Intel\\Shared Libraries\\";

        public ProgramTests()
        {
            // Passing false means a key that is already absent raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(strMachineEnvironmentKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(strSetupKey, false);
            System.Environment.SetEnvironmentVariable("CommonProgramFiles(x86)", "C:\\Program Files (x86)\\Common Files");
        }

        static void Run(params string[] args)
        {
            // The arguments are wrapped in an object array so they bind to Main's single string[]
            // parameter; any exception thrown inside comes back wrapped in
            // TargetInvocationException.
            Assembly.Load("SetEnvironmentVariable").EntryPoint.Invoke(null, new object[] { args });
        }

        static string Machine(string strEnvVariable)
        {
            // This yields null when the value is absent, so an unset variable fails the assertion
            // instead of throwing.
            return (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\" + strMachineEnvironmentKey, strEnvVariable, null);
        }

        [Fact]
        public void RabbitMQ_SetsConfigFileUnderDirAndReplacesIt()
        {
            Run("rabbitmq", "C:\\ProgramData");
            Assert.Equal("C:\\ProgramData\\aspenONE", Machine("RABBITMQ_CONFIG_FILE"));

            // The second run overwrites the value rather than appending to it.
            Run("rabbitmq", "D:\\Data");
            Assert.Equal("D:\\Data\\aspenONE", Machine("RABBITMQ_CONFIG_FILE"));
        }

        [Fact]
        public void AspenCommon64_SetsPathWhenThereIsNone()
        {
            Run("aspencommon64", "C:\\Aspen\\Common64\\");
            Assert.Equal("C:\\Aspen\\Common64\\", Machine("PATH"));
        }

        [Fact]
        public void AspenCommon86_AppendsToPathOnceInAnyCase()
        {
            Registry.SetValue("HKEY_LOCAL_MACHINE\\" + strMachineEnvironmentKey, "PATH", "C:\\Windows");

            Run("aspencommon86", "C:\\Aspen\\Common86\\");
            Assert.Equal("C:\\Windows;C:\\Aspen\\Common86\\", Machine("PATH"));

            // The same folder given in lower case leaves PATH unchanged, so the duplicate check
            // ignores case.
            Run("aspencommon86", "c:\\aspen\\common86\\");
            Assert.Equal("C:\\Windows;C:\\Aspen\\Common86\\", Machine("PATH"));
        }

        [Fact]
        public void JreHome_TakesJavaLocationAndKeepsItWhenTheValueIsGone()
        {
            Registry.LocalMachine.CreateSubKey(strSetupKey).SetValue("JavaLocation", "C:\\Java\\jre");
            Run("jrehome");
            Assert.Equal("C:\\Java\\jre", Machine("JRE_HOME"));

            // After the setup key is deleted, JRE_HOME still holds the earlier value.
            Registry.LocalMachine.DeleteSubKeyTree(strSetupKey);
            Run("jrehome");
            Assert.Equal("C:\\Java\\jre", Machine("JRE_HOME"));
        }

        [Fact]
        public void IntelFortranX64_SetsRedistAndIntel64Path()
        {
            Run("intelfortranx64");
            Assert.Equal(strRedist, Machine("INTEL_DEV_REDIST"));
            Assert.Equal(strRedist + "redist\\intel64_win\\compiler\\", Machine("PATH"));
        }

        [Fact]
        public void IntelFortranX86_SetsRedistAndIa32Path()
        {
            Run("intelfortranx86");
            Assert.Equal(strRedist, Machine("INTEL_DEV_REDIST"));
            Assert.Equal(strRedist + "redist\\ia32_win\\compiler\\", Machine("PATH"));
        }

        [Fact]
        public void Keywords_MatchInAnyCaseAndOneIsRequired()
        {
            Run("RabbitMQ", "C:\\ProgramData");
            Assert.Equal("C:\\ProgramData\\aspenONE", Machine("RABBITMQ_CONFIG_FILE"));

            // With no arguments the program indexes an empty array, and Invoke wraps the resulting
            // IndexOutOfRangeException.
            Exception e = Assert.Throws<TargetInvocationException>(() => Run());
            Assert.IsType<IndexOutOfRangeException>(e.InnerException);
        }
    }
}

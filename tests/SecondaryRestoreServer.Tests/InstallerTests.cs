/*
 * Tests the installer by putting a runtime version in the registry, running its ProgressWindow in
 * a message loop, and then checking the install log, the server's log and the files left in the
 * temp folder. Install is the path every install test takes, and it returns only once the window
 * has closed. Tests that need a clean start delete the folder themselves. The VVServer tests start
 * a detached process under that name to check that cleanup waits for it, and that it still
 * finishes after the window is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SecondaryRestoreServer.Tests
{
    // The tests share <temp>/SecondaryRestoreServer, as the installer always uses it, so they stay in one class.
    public class InstallerTests
    {
        /// <summary>
        /// This is the key that the runtime installer writes to, given with its root because
        /// Registry.SetValue needs the full path.
        /// </summary>
        const string RuntimeKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64";
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "SecondaryRestoreServer");
        static readonly string InstallLog = Path.Combine(Folder, "RestoreServerInstall.log");

        /// <summary>
        /// This runs before any test, so both the Registry calls here and the child processes the
        /// installer starts use the same registry folder.
        /// </summary>
        static InstallerTests()
        {
            // Mono keeps HKEY_LOCAL_MACHINE under this folder; the runtime stand-in, a child, inherits it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        static void Install(int runtimeMinor, ProgressWindow window = null)
        {
            Registry.SetValue(RuntimeKey, "Major", 14, RegistryValueKind.DWord);
            Registry.SetValue(RuntimeKey, "Minor", runtimeMinor, RegistryValueKind.DWord);
            // Application.Run blocks until the window closes, so the install runs while the window
            // is shown.
            Application.Run(window ?? new ProgressWindow());
        }

        [Fact]
        public void FreshRunExtractsInstallsRuntimeLaunchesServerAndCleansUp()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);

            using (ProgressWindow window = new ProgressWindow())
            {
                Assert.Equal("Secondary Restore Server Installer", window.Text);
                Assert.NotNull(window.Icon);
                Assert.Equal("Extracting Secondary Restore Server...", window.Controls.OfType<Label>().Single().Text);
                Assert.Equal(22, window.Controls.OfType<ProgressBar>().Single().Maximum);
            }

            // Minor 31 is below the 32 that the runtime installer records, so this run is expected
            // to install the runtime.
            Install(31);

            string log = File.ReadAllText(InstallLog);
            Assert.Contains("Extracting " + Path.Combine(Folder, "vcredist_x64.exe"), log);
            Assert.Contains("Installing Visual C++ Redistributable", log);
            Assert.Contains("SecondaryRestoreSrv ran in " + Folder + "; VaultDB.cfg found",
                File.ReadAllText(Path.Combine(Folder, "SecondaryRestoreSrv.log")));
            // Only these three files may remain after cleanup. Sorting them ordinally makes the
            // comparison independent of the order the directory returns them in.
            Assert.Equal(new[] { "RestoreServerInstall.log", "SecondaryRestoreSrv.log", "VaultDB.cfg" },
                Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }

        [Fact]
        public void RerunWithCurrentRuntimeKeepsTheUsersVaultDBcfg()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            // A VaultDB.cfg that already exists must survive a rerun unchanged.
            File.WriteAllText(Path.Combine(Folder, "VaultDB.cfg"), "the user's own settings");

            // Minor 32 matches the recorded runtime, so no runtime install is expected.
            Install(32);

            string log = File.ReadAllText(InstallLog);
            Assert.Contains("no install/upgrade required", log);
            Assert.DoesNotContain("Installing Visual C++ Redistributable", log);
            Assert.Equal("the user's own settings", File.ReadAllText(Path.Combine(Folder, "VaultDB.cfg")));
        }

        // A copy of sleep named VVServer, started the way the installer meets it: not as its own child.
        static Process[] StartVVServer()
        {
            string vvserver = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VVServer");
            File.Copy("/bin/sleep", vvserver, true);
            // The trailing & sends sleep to the background, so sh exits at once. WaitForExit waits
            // only for sh, and VVServer runs on for about two seconds.
            Process.Start("/bin/sh", "-c \"'" + vvserver + "' 2 &\"").WaitForExit();
            Process[] running = Process.GetProcessesByName("VVServer");
            // The detached process may not be listed yet, so this polls up to 50 times at 100 ms
            // intervals.
            for (int tries = 0; running.Length == 0 && tries < 50; tries++)
            {
                Thread.Sleep(100);
                running = Process.GetProcessesByName("VVServer");
            }
            Assert.NotEmpty(running);
            return running;
        }

        [Fact]
        public void RunningVVServerIsWaitedForBeforeCleanup()
        {
            Process[] running = StartVVServer();

            Install(32);

            // Every VVServer process must have exited by the time Install returns.
            Assert.All(running, process => Assert.True(process.HasExited));
            Assert.Contains("Waiting for all instances of VVServer.exe to exit", File.ReadAllText(InstallLog));
            Assert.False(File.Exists(Path.Combine(Folder, "Activation.dll")));
        }

        [Fact]
        public void ClosingTheWindowLetsTheInstallFinishWithoutIt()
        {
            StartVVServer();
            ProgressWindow window = new ProgressWindow();
            Label label = window.Controls.OfType<Label>().Single();
            label.TextChanged += delegate
            {
                // BeginInvoke queues Close on the window's thread, so the window closes after this
                // handler returns rather than inside the text change.
                if (label.Text.StartsWith("Waiting")) window.BeginInvoke(new MethodInvoker(window.Close));
            };

            Install(32, window);

            string extracted = Path.Combine(Folder, "Activation.dll");
            // Cleanup goes on after the window has closed, so this polls up to 100 times at 100 ms
            // intervals for the extracted file to be removed.
            for (int tries = 0; File.Exists(extracted) && tries < 100; tries++) Thread.Sleep(100);
            Assert.False(File.Exists(extracted));
        }

        [Fact]
        public void AssemblyCarriesTalvivelVersion()
        {
            Assembly installer = typeof(ProgressWindow).Assembly;

            Assert.Equal(Talvivel.Version.PRODUCT_NAME, installer.GetCustomAttribute<AssemblyProductAttribute>().Product);
            Assert.Equal(Talvivel.Version.COMPANY_NAME, installer.GetCustomAttribute<AssemblyCompanyAttribute>().Company);
            Assert.Equal(Talvivel.Version.COPYRIGHT_TEXT, installer.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright);
            Assert.Equal(Talvivel.Version.PRODUCT_VERSION, installer.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
        }
    }
}

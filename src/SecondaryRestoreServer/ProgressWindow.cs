/*
 * Unpacks every byte-array resource into a fixed temp folder and runs the unpacked server while
 * showing progress. The constructor sizes the progress bar from the resource set and starts a
 * worker thread when the form loads. The worker opens a log in that folder and writes out the
 * files. It runs vcredist_x64.exe if the registry shows an older runtime, then hides the window
 * while SecondaryRestoreSrv.exe runs. Afterwards it waits for VVServer processes, deletes the
 * extracted files except VaultDB.cfg, and closes the form. log_ is set only inside DoInstall's
 * using block, so AddToLog does nothing outside it.
 */
using System;
using System.IO;
using System.Resources;
using System.Threading;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace SecondaryRestoreServer
{
    public partial class ProgressWindow : Form
    {
        /// <summary>
        /// Required runtime is 14.32 or later; IsRedistCurrent compares the registry's Major/Minor
        /// against these.
        /// </summary>
        private const int VCREDIST_MAJOR = 14;
        private const int VCREDIST_MINOR = 32;
        /// <summary>
        /// Registry.GetValue takes the full key name, including the root hive, as one string.
        /// </summary>
        private const string RUNTIME_REG_KEY =
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64";

        /// <summary>
        /// Started from the Load event so the form's handle exists before the worker calls Invoke.
        /// </summary>
        private Thread thread_;
        private StreamWriter log_ = null;

		public ProgressWindow()
		{
            InitializeComponent();

            progressBar1.Value = 0;
            progressBar1.Minimum = 0;

            // Only byte[] entries are counted, matching ExtractFiles, which advances the bar once
            // per such entry whether it writes it or skips it.
            int numResources = 0;
            foreach (DictionaryEntry entry in GetResourceEntries())
            {
                if (entry.Value is byte[])
                {
                    numResources++;
                }
            }

            // For example, 5 file resources give Maximum 6; the extra step advances only when the
            // redistributable installer actually runs.
            progressBar1.Maximum = 1 + numResources;	// 1 extra for an install step.

            thread_ = new Thread(new ThreadStart(DoInstall));
            Load += delegate { thread_.Start(); };
		}

        ResourceManager resourceMan;
        internal ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and reused by the constructor, ExtractFiles and
                // CleanupTempFiles.
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SecondaryRestoreServer.Properties.Resources.release",
                        typeof(Properties.Resources_release).Assembly);
                }
                return resourceMan;
            }
        }
        ResourceSet GetResourceEntries()
        {
            // createIfNotExists and tryParents are true, so a UI culture without its own set falls
            // back to the neutral resources.
            return ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
        }

        // Once the user has closed the window, the install goes on without it.
        new object Invoke(Delegate method, params object[] args)
        {
            // Calls to Invoke inside this class bind to this hiding method, so every marshalled
            // update from the worker, including Close, is skipped rather than throwing once the
            // form is disposed.
            return IsDisposed ? null : base.Invoke(method, args);
        }

        delegate void SetTextCallback(string text);
        void SetLabelText(string text)
        {
            // On the worker thread this re-enters itself through Invoke so the label is set on the
            // UI thread.
            if (this.label1.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetLabelText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.label1.Text = text;
            }
        }

        void IncrementProgress()
        {
            // Same marshalling pattern as SetLabelText, with no arguments.
            if (this.progressBar1.InvokeRequired)
            {
                Invoke(new MethodInvoker(IncrementProgress));
            }
            else
            {
                this.progressBar1.Increment(1);
            }
        }

        void AddToLog(string line)
        {
            if (log_ == null)
            {
                return;
            }

            // Each line is prefixed with the culture-formatted short date and time and two spaces.
            DateTime now = DateTime.Now;
            log_.Write(now.ToShortDateString() + " " + now.ToShortTimeString() + "  ");
            log_.WriteLine(line);
        }

        void DoInstall()
        {
            string path = "";
            try
            {
                path = CreateTempPath();
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to create temporary folder.  " + e.Message + " Setup will now exit.",
                    "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Close has to run on the UI thread, so it is marshalled like every other form
                // call from the worker.
                Invoke(new MethodInvoker(this.Close));
                return;
            }

            // OK, we have a temporary directory we can use -- Create a log file, and log all the details.
            using (log_ = File.AppendText(path + "RestoreServerInstall.log"))
            {
                // AppendText keeps earlier runs in the same log, so this separator marks the start
                // of each run.
                AddToLog("-------------------------------------------");

                try
                {
                    ExtractFiles(ref this.progressBar1, path);

                    // InstallVCRedist either returns 0 or throws, so this branch is taken whenever
                    // it does not throw.
                    if (0 == InstallVCRedist(path))
                    {
                        // The window stays hidden for as long as the server process runs, and is
                        // shown again for the wait and cleanup steps.
                        Invoke(new MethodInvoker(this.Hide));
                        LaunchSecondaryRestoreServer(path);
                        Invoke(new MethodInvoker(this.Show));

                        WaitForVVServer(path);

                        CleanupTempFiles(path);
                    }

                }
                catch (Exception e)
                {
                    // The error is logged before the message box; the box blocks the worker, so
                    // the form closes only after it is dismissed.
                    AddToLog(e.Message);
                    MessageBox.Show(e.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            // Whatever happens, when the install completes, shut the extractor down.
            this.Invoke(new MethodInvoker(this.Close));
        }

        // Create a temporary non-random path to unpack prereqs into.
        string CreateTempPath()
        {
            // For example, the temp folder plus "SecondaryRestoreServer\"; the trailing separator
            // lets callers append file names directly.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SecondaryRestoreServer") + System.IO.Path.DirectorySeparatorChar;
            // Does nothing if the folder already exists, so later runs reuse it along with any
            // VaultDB.cfg kept from before.
            System.IO.Directory.CreateDirectory(path);
            return path;
        }

        // Dump the files to the sent temporary path.
        void ExtractFiles(ref ProgressBar progressBar, string path)
        {
            AddToLog("Extracting files");
            foreach (DictionaryEntry entry in GetResourceEntries())
            {
                // The resource name becomes the file name inside the extraction folder.
                string key = entry.Key.ToString();
                byte[] value = entry.Value as byte[];

                if (value != null)
                {
                    // For VaultDB.cfg, only extract the file if it doesn't exist.
                    if (key.Equals("VaultDB.cfg", StringComparison.InvariantCultureIgnoreCase) && File.Exists(path + key))
                    {
                        // The skipped file still counts as a step, so the bar stays in line with
                        // the constructor's count.
                        IncrementProgress();
                    }
                    else
                    {
                        WriteBytesToFile(path + key, value);
                    }
                }
            }
        }

        void WriteBytesToFile(string filename, byte[] bytes)
        {
            AddToLog("Extracting " + filename);
            // File.Create truncates any existing file of that name, so every file except
            // VaultDB.cfg is replaced on each run.
            using (BinaryWriter bw = new BinaryWriter(File.Create(filename)))
            {
                bw.Write(bytes);
            }
            IncrementProgress();
        }

        bool IsRedistCurrent()
        {
            bool retval = false;

            int major = 0;
            int minor = 0;
            // GetValue returns the default 0 when the value is missing and null when the key is
            // missing; both leave the version at 0.
            object majorObj = Microsoft.Win32.Registry.GetValue(RUNTIME_REG_KEY, "Major", 0);
            if( null != majorObj )
            {
                major = (int)majorObj;
            }
            object minorObj = Microsoft.Win32.Registry.GetValue(RUNTIME_REG_KEY, "Minor", 0);
            if( null != minorObj )
            {
                minor = (int)minorObj;
            }
            
            // For example, 14.31 needs an install, while 14.32 or 15.0 counts as current.
            if( (major > VCREDIST_MAJOR) ||
                ((major == VCREDIST_MAJOR) && (minor >= VCREDIST_MINOR)) )
            {
                AddToLog("Current VCRedist at or above required version - no install/upgrade required");
                retval = true;
            }
            else
            {
                AddToLog("Current VCRedist below required version - install/upgrade required");
            }

            return retval;
        }

        int InstallVCRedist(string path)
        {
            if (IsRedistCurrent())
            {
                return 0;
            }

            Invoke(new SetTextCallback(SetLabelText), new object[] { "Installing Visual C++ Redistributable..." });

		    AddToLog("Installing Visual C++ Redistributable");

            string bootstrapper = "vcredist_x64.exe";

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = path + bootstrapper;
            psi.Arguments = "";
            psi.CreateNoWindow = true;

            Process proc = Process.Start(psi);
            // Blocks the worker until the installer finishes.
            proc.WaitForExit();
            int exitCode = proc.ExitCode;
            proc.Dispose();

            // Windows Installer code 3010 means success with a reboot pending and 1638 means
            // another version is already installed, so both are treated as success; any other
            // non-zero code throws to DoInstall.
            if( exitCode == 3010 )
            {
			    AddToLog( "Reboot required." );
                exitCode = 0;
            }
            else if( exitCode == 1638 )
            {
                AddToLog( "A newer version is already installed." );
                exitCode = 0;
            }
            else if( exitCode != 0 )
            {
                throw new Exception( "Visual C++ Redistributable install failed with exit code " + exitCode + "." );
            }

            IncrementProgress();

            return exitCode;
        }

        void LaunchSecondaryRestoreServer(string path)
        {
            Invoke(new SetTextCallback(SetLabelText), new object[] { "Launching Secondary Restore Server..." });
            AddToLog("Launching SecondaryRestoreSrv.exe");
            Process p = new Process();
            // The working directory is the extraction folder, so relative paths used by the server
            // resolve there.
            p.StartInfo.FileName = path + "SecondaryRestoreSrv.exe";
            p.StartInfo.WorkingDirectory = path;
            p.Start();
            // DoInstall does not move on until the server exits.
            p.WaitForExit();
            p.Dispose();

            AddToLog("SecondaryRestoreSrv.exe has closed");
        }

        void WaitForVVServer(string path)
        {
            // A snapshot taken now; instances started later are not waited for, and if none are
            // running nothing is shown.
            Process[] processes = Process.GetProcessesByName("VVServer");

            if (processes.Length > 0)
            {
                Invoke(new SetTextCallback(SetLabelText), new object[] { "Waiting for all instances of VVServer.exe to exit..." });

                AddToLog("Waiting for all instances of VVServer.exe to exit");
                foreach (Process process in processes)
                {
                    while (!process.HasExited) Thread.Sleep(100);
                    process.Dispose();
                }
            }
        }

        void CleanupTempFiles(string path)
        {
            Invoke(new SetTextCallback(SetLabelText), new object[] { "Cleaning up temporary files..." });

            AddToLog("Cleaning up temporary files");
            // Walks the same resource list as ExtractFiles, so exactly the extracted names are
            // deleted, except VaultDB.cfg, which is kept for the next run.
            foreach (DictionaryEntry entry in GetResourceEntries())
            {
                string key = entry.Key.ToString();
                if ((entry.Value is byte[]) &&
                    !key.Equals("VaultDB.cfg", StringComparison.InvariantCultureIgnoreCase))
                {

                    // File.Delete does not throw when the file is already gone; the log file and
                    // the folder itself stay behind.
                    File.Delete(path + key);
                }
            }
        }
    }
}

// Stand-in for vcredist_x64.exe, the Visual C++ x64 runtime installer of the payload (outside code).
// It installs no runtime: it records the runtime version it stands for where the installer reads it, and exits 0.
using Microsoft.Win32;

namespace VCRedistStub
{
    static class Program
    {
        static int Main()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64"))
            {
                key.SetValue("Major", 14, RegistryValueKind.DWord);
                key.SetValue("Minor", 32, RegistryValueKind.DWord);
            }
            return 0;
        }
    }
}

using System.Reflection;
using SecondaryRestoreServer;
using Xunit;

namespace SecondaryRestoreServer.Tests
{
    public class InstallerTests
    {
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

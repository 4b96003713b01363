using System.Reflection;

[assembly: AssemblyCompany(Talvivel.Version.COMPANY_NAME)]
[assembly: AssemblyProduct(Talvivel.Version.PRODUCT_NAME)]
[assembly: AssemblyCopyright(Talvivel.Version.COPYRIGHT_TEXT)]
[assembly: AssemblyVersion(Talvivel.Version.PRODUCT_VERSION)]
[assembly: AssemblyFileVersion(Talvivel.Version.PRODUCT_VERSION)]

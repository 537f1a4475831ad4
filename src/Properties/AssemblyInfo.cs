using MelonLoader;
using System.Reflection;
using VelmeTro.Polarized;

[assembly: AssemblyTitle(Main.Name)]
[assembly: AssemblyDescription(Main.Description)]
[assembly: AssemblyCompany(Main.Company)]
[assembly: AssemblyProduct(Main.Name)]
[assembly: AssemblyVersion(Main.Version)]
[assembly: AssemblyFileVersion(Main.Version)]

[assembly: MelonInfo(typeof(Main), Main.Name, Main.Version, Main.Author, Main.DownloadLink)]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

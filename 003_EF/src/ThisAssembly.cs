/// <summary>
/// Build identity constants for this assembly, readable in code without reflection: name, title,
/// configuration, version strings and source commit. GitCommitDate is static readonly because a
/// DateTime cannot be const, and it is built from a UTC tick count. The informational version joins
/// the file version and a commit prefix with a plus sign.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly {
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "2.16.1.1";
    internal const string AssemblyInformationalVersion = "2.16.1.1+53f9e92aa0";
    internal const string AssemblyName = "TALDAREN.Framework.Repository.EF";
    internal const string AssemblyTitle = "TALDAREN.Framework.Repository.EF";
    internal const string AssemblyVersion = "2.16.0.0";
    internal const string GitCommitId = "53f9e92aa0d7ef3e0de5c8ef7836f2865cc098e7";
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638584512980000000L, global::System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "TALDAREN.Framework.Repository.EF";
}

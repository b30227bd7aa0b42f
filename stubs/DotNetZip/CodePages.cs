// Set-up for DotNetZip (the real Ionic.Zip package from NuGet): DotNetZip writes entry names in the IBM437 code page,
// which .NET knows only once the code-page encodings are registered. This registers them when the stand-ins' assembly
// is first used, before the game's zip code can run.
using System.Runtime.CompilerServices;
using System.Text;

static class DotNetZipCodePages {
#pragma warning disable CA2255 // a module initializer is the one place that runs before any caller of DotNetZip
    [ModuleInitializer]
    internal static void Register() {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }
#pragma warning restore CA2255
}

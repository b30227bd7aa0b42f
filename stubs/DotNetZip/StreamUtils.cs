// Stand-in for StreamUtils, the stream copy helper that the game's zip code (zipLoader) calls beside DotNetZip's
// Ionic.Zip (the real DotNetZip package from NuGet, referenced by Stubs.csproj), which has no such helper.
using System.IO;

public static class StreamUtils {
    /// <summary>Copies the rest of source into destination through buffer.</summary>
    public static void Copy(Stream source, Stream destination, byte[] buffer) {
        int read;
        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            destination.Write(buffer, 0, read);
    }
}

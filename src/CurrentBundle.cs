/// <summary>
/// What this build is: the app's identifier, its version (as GameVersion reads it, "major.minor")
/// and the build's revision.
/// </summary>
public static class CurrentBundle
{
    public const string identifier = "com.example.citybuilder";
    public const string version = "1.0";
    public const int revision = 1;
}

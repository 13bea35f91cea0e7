/// <summary>
/// Product constants used to build the caption and message of the uninstall prompt.
/// </summary>
internal static class ThisAssembly
{
    public const string ProductName = "DataObjects.Net";
    public const string ProductCompany = "Lanlafen LLC";
    public const string ProductCopyright = "© 2003-2015 Lanlafen LLC";

    public const string ProductVersion = "4.6.9, Net35-Release, bfffdbc70fb5:2015-07-03";

    public const string Version = "4.6.0.0";

    public const string FileVersion = "4.6.9.2763";

    public const string PublicKeyToken = "${PublicKeyToken}";

    public const string Configuration = "Net35-Release";
}

/// <summary>
/// Shared constants for the registry location and version strings, plus static flags marking the
/// product edition.
/// </summary>
internal class ProductAttributes

{

    public const string sRegistrySettingLocation = @"Software\Belnelia\Aspen Utilities\";

    public const string sProductVersion = "38.0";

    public static bool bProductIsECM = false;

    public static bool bProductIsAUP = true;

    public const string ExternalVersion = "V12";
}

/*
 * Licence levels; App's default licence stores DEMO as LicensingData.ProductID.
 */
namespace Fenvinia.Enums
{
    public enum VersionType
    {
        DEMO, PERSONAL
    }
}

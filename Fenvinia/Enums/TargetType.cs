/*
 * Names where a shingle was found: a web page or a file.
 */
namespace Fenvinia.Enums
{
    public enum TargetType
    {
        WebPage, File
    }
}

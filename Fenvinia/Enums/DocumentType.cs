/*
 * Names a document's origin: a disk file, plain text, or web text.
 */
namespace Fenvinia.Enums
{
    public enum DocumentType
    {
        FileFromDisk, Text, WWWText
    }
}

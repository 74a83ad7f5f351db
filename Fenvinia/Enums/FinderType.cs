/*
 * Names two finder modes: multiple texts, or two texts.
 */
namespace Fenvinia.Enums
{
    public enum FinderType
    {
        MultipleText, TwoTexts
    }
}

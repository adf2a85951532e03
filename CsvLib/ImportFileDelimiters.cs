/*
 * Names four field separators for an import: tab, semicolon, comma or space.
 */
namespace CsvLib
{
    public enum ImportFileDelimiters
    {
        Tab,
        Semicolon,
        Comma,
        Space
    }
}

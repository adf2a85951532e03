/*
 * Provides a static Load method that takes a FileOpenDefinitions for the file.
 */
namespace CsvLib
{
    public class LoadCsv
    {
        public static void Load(FileOpenDefinitions fileOpenDefinitions)
        {
        }
    }
}

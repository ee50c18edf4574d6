/*
 * Marks a listing entry as either a directory or a file.
 */
namespace FTPOperations
{
    public enum FileType
    {
        Directory,
        File
    }
}

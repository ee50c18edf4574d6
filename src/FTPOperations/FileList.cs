/*
 * Holds one listing entry; name-only listings leave Size and DateTime unset.
 */
namespace FTPOperations
{
    public class FileList
    {
        public string FileName { get; set; }
        public FileType FileType { get; set; }
        public long Size { get; set; }
        public string DateTime { get; set; }
    }
}

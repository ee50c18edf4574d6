/*
 * Groups three file lists under the Details, Css and Img properties.
 */
using System.Collections.Generic;

namespace FTPOperations
{
    public class FileDetails
    {
        public List<FileList> Details { get; set; }
        public List<FileList> Css { get; set; }
        public List<FileList> Img { get; set; }
    }
}

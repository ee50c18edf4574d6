/*
 * Maps the command word in the first argument to one Operation call. The next three arguments give
 * host, user name and password. The connect, list, upload and delete commands also take a fifth
 * argument, the folder or the local file. Each command prints its own JSON result.
 */
using System;
using FTPOperations;

namespace FTP
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            try
            {
                // Too few arguments throw IndexOutOfRangeException, which the catch below prints
                // as a failed Result. An unknown command prints nothing.
                switch (args[0])
                {
                    case "connect":
                        new Operation(args[1], args[2], args[3]).Connect(args[4]);
                        break;
                    case "list":
                        new Operation(args[1], args[2], args[3]).ListDirectoryDetails(args[4]);
                        break;
                    case "upload":
                        new Operation(args[1], args[2], args[3]).Upload(args[4]);
                        break;
                    case "delete":
                        new Operation(args[1], args[2], args[3]).DeleteFiles(args[4]);
                        break;
                    case "download":
                        new Operation(args[1], args[2], args[3]).DownloadFile();
                        break;
                    case "details":
                        new Operation(args[1], args[2], args[3]).GetFileDetails();
                        break;
                }
            }
            catch (Exception ex)
            {
                var result = new Result<string>(false, null, ex.Message);
                Console.WriteLine(result.JsonResult);
            }
        }
    }
}

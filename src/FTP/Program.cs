using System;
using FTPOperations;

namespace FTP
{
    class Program
    {
        /// <summary>
        /// Arguments are command, host, user, password, then the folder or file; download and
        /// details use only the first four.
        /// </summary>
        static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            try
            {
                // Missing arguments throw IndexOutOfRangeException, which is printed as a failed
                // JSON result; an unknown command prints nothing.
                switch (args[0])
                {
                    case "connect":
                        var op1 = new Operation(args[1], args[2], args[3]);
                        op1.Connect(args[4]);
                        break;
                    case "list":
                        var op2 = new Operation(args[1], args[2], args[3]);
                        op2.ListDirectoryDetails(args[4]);
                        break;
                    case "upload":
                        var op3 = new Operation(args[1], args[2], args[3]);
                        op3.Upload(args[4]);
                        break;
                    case "delete":
                        var op4 = new Operation(args[1], args[2], args[3]);
                        op4.DeleteFiles(args[4]);
                        break;
                    case "download":
                        var op5 = new Operation(args[1], args[2], args[3]);
                        op5.DownloadFile();
                        break;
                    case "details":
                        var op6 = new Operation(args[1], args[2], args[3]);
                        op6.GetFileDetails();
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

/*
 * Runs single FTP commands against one server through FtpWebRequest and prints each outcome to the
 * console as a serialized Result. The _host field is the shared state. Connect,
 * ListDirectoryDetails and Upload append a path to it, while GetFileDetails and DeleteFiles set it
 * per request from a saved base. InitializeFtpRequestObject then builds the request from whatever
 * _host holds at that moment. DownloadFile appends nothing, so its host must already name the
 * file. Listing text is fetched through GetResponseFromRequestObject, which turns any failure into
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FTPOperations;

namespace FTP
{
    class Operation
    {
        /// <summary>
        /// Holds the server plus the path for the next request. Methods extend it in place, so its
        /// value depends on which calls came before.
        /// </summary>
        private string _host;
        private string _username;
        private string _password;

        public Operation(string host, string username, string password)
        {
            _host = host;
            _username = username;
            _password = password;
        }

        /// <summary>
        /// Builds a request for whatever _host holds now, so callers set _host to the full target
        /// before calling. Each request is binary mode, active mode and closes after one command,
        /// with 20 second timeouts.
        /// </summary>
        public FtpWebRequest InitializeFtpRequestObject()
        {
            var request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _host));
            request.UseBinary = true;
            request.UsePassive = false;
            request.KeepAlive = false;
            request.Timeout = 20 * 1000;
            request.ReadWriteTimeout = 20 * 1000;
            request.Credentials = new NetworkCredential(_username, _password);
            return request;
        }

        /// <summary>
        /// Reads the whole response body as UTF-8 text. Any exception, such as a refused login or a
        /// missing folder, yields null instead, so callers must treat null as failure.
        /// </summary>
        public string GetResponseFromRequestObject(FtpWebRequest request)
        {
            FtpWebResponse response = null;
            StreamReader streamReader = null;
            try
            {
                response = (FtpWebResponse)request.GetResponse();
                streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                return streamReader.ReadToEnd();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (streamReader != null) //close stream whatever happen
                    streamReader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Checks that the folder can be listed with these credentials and prints the server banner
        /// on success. The listing body is read and then discarded.
        /// </summary>
        public bool Connect(string folderPath)
        {
            FtpWebRequest request = null;
            FtpWebResponse response = null;
            try
            {
                // The folder stays appended to _host for the rest of this object's life.
                _host += folderPath;
                request = InitializeFtpRequestObject();
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                response = (FtpWebResponse)request.GetResponse();
                var result = new Result<string>(true,response.BannerMessage, null);
            
                var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                streamReader.ReadToEnd();

                if (response != null)
                    response.Close();
                Console.WriteLine(result.JsonResult);
                return true;
            }
            catch (WebException ex)
            {
                FtpWebResponse resp = null;
                resp = (FtpWebResponse) ex.Response;
                string errorMessage;
                // A protocol error whose message carries reply code 427 or 500 is reported as
                // ConnectFailure. Every other failure reports the status name, such as Timeout.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    if (ex.Message.Contains("427") || ex.Message.Contains("500"))
                    {
                        errorMessage = "ConnectFailure";
                    }
                    else
                    {
                        errorMessage = Convert.ToString(ex.Status);
                    }
                }
                else
                {
                    errorMessage = Convert.ToString(ex.Status);
                }
              
                // When the server sent a reply, its banner becomes Data; otherwise Data repeats
                // the error text.
                if (resp != null)
                {
                    var result = new Result<string>(false, resp.BannerMessage, errorMessage);
                    resp.Close();
                    Console.WriteLine(result.JsonResult);
                }
                else
                {
                    var result = new Result<string>(false, errorMessage, errorMessage);
                    Console.WriteLine(result.JsonResult);
                }
               

                return false;
            }
            finally
            {
                // Runs on success and on failure, so the request is aborted either way.
                if (request != null)
                    request.Abort();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Lists three fixed folders in detail and prints one list of files per folder, in the
        /// order of the folders array.
        /// </summary>
        public  void GetFileDetails()
        {
            FtpWebRequest request = null;
            try
            {
               string[] folders = {  "/2:%5cwww%5cuser","/2:%5cwww%5cuser%5ccss", "/2:%5cwww%5cuser%5cimg" };

                // Each folder is joined to this saved base, so folder paths don't pile up across
                // iterations.
                var host = _host;
                var fileDetails = new List<List<FileList>>();
            
                var culture = CultureInfo.GetCultureInfo("en-us");
                foreach (var folder in folders)
                {

                    _host = host + folder;
                    request = InitializeFtpRequestObject();
                    request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                    // On failure this is null, and the Split below then throws, which the general
                    // catch prints as a failed Result.
                    var responseString = GetResponseFromRequestObject(request);

                    // Pauses 2 milliseconds before parsing and before the next request.
                    Thread.Sleep(2);

                        // Lines are split on CR LF and on a bare line feed, so either kind of
                        // listing gives clean names.
                        var lines = responseString.Split(new[] {"\r\n", "\n"},
                            StringSplitOptions.RemoveEmptyEntries);


                        var list = new List<FileList>();

                        foreach (var item in lines)
                        {
                            // Splitting on runs of spaces means a name with a space yields extra
                            // tokens and matches neither format below, so that line is skipped.
                            var itemArr = item.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);

                            // Four tokens is the DOS-style form: date, time, size or <DIR>, then
                            // name. The name token loses its first two characters, and a size such
                            // as "1,234" parses as 1234.
                            if (itemArr.Length == 4)
                            {
                                var fileFullName = itemArr[3].Substring(2);
                                // Only names holding a dot count as files, so a file without an
                                // extension is left out; folders (<DIR>) are left out too.
                                if (fileFullName != "." && fileFullName != ".." && fileFullName.Contains(".") && itemArr[2] != "<DIR>")
                                {
                                    var size = long.Parse(itemArr[2].Replace(",", ""), culture);

                                    list.Add(new FileList
                                    {
                                        FileName = fileFullName,
                                        FileType = FileType.File,
                                        DateTime = itemArr[0] + " " + itemArr[1],
                                        Size = size
                                    });
                                }
                            }

                            else if (itemArr.Length == 9)
                            {
                                // Nine tokens is the Unix-style form: size at index 4, date parts
                                // at 5 to 7, and the name last, cut after its final backslash.
                                var last = itemArr[itemArr.Length - 1];
                                var lastIndex = last.LastIndexOf("\\", StringComparison.CurrentCulture);
                                var fileFullName = last.Substring(lastIndex + 1);
                                if (fileFullName != "." && fileFullName != ".." && fileFullName.Contains("."))
                                {
                                    // The size token is parsed as it stands, with no comma removal
                                    // in this form.
                                    var size = long.Parse(itemArr[4], culture);

                                    list.Add(new FileList
                                    {
                                        FileName = fileFullName,
                                        FileType = FileType.File,
                                        DateTime = itemArr[5] + " " + itemArr[6] + " " + itemArr[7],
                                        Size = size
                                    });
                                }
                            }

                        }

                    // Each folder adds exactly one list, possibly empty, so the output keeps one
                    // entry per folder.
                    fileDetails.Add(list);
                    request.Abort();
                }

                var result = new Result<List<List<FileList>>>(true, fileDetails, null);
                Console.WriteLine(result.JsonResult);
            }
            catch (WebException ex)
            {
                var result = new Result<string>(false, ex.Status.ToString(), ex.Message);
                Console.WriteLine(result.JsonResult);
            }       
            catch (Exception ex)
            {
                var result = new Result<string>(false, ex.ToString(), ex.Message);
                Console.WriteLine(result.JsonResult);
            }
            finally
            {
                if (request != null)
                    request.Abort();
            }
        }

        /// <summary>
        /// Sends a name-only listing (ListDirectory), so entries carry just a name and the File
        /// type, and Size and DateTime stay unset. With isDeleteFiles true, the success and
        /// null-body results are not printed, which leaves DeleteFiles to print its own outcome.
        /// </summary>
        public List<FileList> ListDirectoryDetails(string folderPath, bool isDeleteFiles = false)
        {
            FtpWebRequest request = null;
            try
            {

                _host += folderPath;
                request = InitializeFtpRequestObject();
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                
                var responseString = GetResponseFromRequestObject(request);

                // GetResponseFromRequestObject reports every request failure as null, so this
                // branch covers an unreachable server, a bad login and a missing folder alike.
                if (responseString == null)
                {
                    var res = new Result<string>(false, "null", "plc is off or ethernet issue");
                    if (!isDeleteFiles)
                    {
                        Console.WriteLine(res.JsonResult);
                    }


                    return null;
                }
                var lines = responseString.Split(new[] { "\r\n", "\n" },
                    StringSplitOptions.RemoveEmptyEntries);



                var list = new List<FileList>();

                foreach (var item in lines)
                {
                    // Keeps the part after the last backslash, so "a\b\c.txt" gives "c.txt". A
                    // line without a backslash is kept whole, since LastIndexOf returns -1.
                    var lastIndex = item.LastIndexOf("\\", StringComparison.CurrentCulture);
                    var fileFullName = item.Substring(lastIndex + 1);
                    if (fileFullName != "." && fileFullName != ".." && fileFullName.Contains("."))
                    {
                        list.Add(new FileList
                        {
                            FileName = fileFullName,
                            FileType = FileType.File
                        });
                    }
                }

                var result = new Result<List<FileList>>(true, list, "");
                if (!isDeleteFiles)
                {
                    Console.WriteLine(result.JsonResult);
                }


                return list;
            }
            catch (WebException ex)
            {
                var result = new Result<string>(false, ex.Status.ToString(), ex.Message);
                Console.WriteLine(result.JsonResult);
            }
            catch (Exception ex)
            {
                var result = new Result<string>(false, ex.ToString(), ex.Message);
                Console.WriteLine(result.JsonResult);
            }
            finally
            {
                if (request != null)
                    request.Abort();

            }

            // Reached only after a caught exception, which is printed even when isDeleteFiles is
            // set.
            return null;
        }

        /// <summary>
        /// Uploads a local file under its own name into the folder already held in _host, then
        /// prints the local path on success.
        /// </summary>
        public void Upload(string file)
        {
            FtpWebRequest request = null;
            try
            {
                FileInfo fileInfo = new FileInfo(file);
                 _host += "/" + fileInfo.Name;
                 request = InitializeFtpRequestObject();
                request.Method = WebRequestMethods.Ftp.UploadFile;

                byte[] all = File.ReadAllBytes(file);
                // ContentLength comes from reading the whole file first; the file is then reopened
                // and streamed below.
                request.ContentLength = all.Length;

                using (Stream requestStream = request.GetRequestStream())
                using (FileStream fs = File.OpenRead(file))
                {
                    int bufferSize = 256;
                    byte[] buffer = new byte[bufferSize];
                    int bytesRead = 0;

                    // Copies in 256-byte chunks until Read returns 0. The last pass writes zero
                    // bytes, which leaves the stream unchanged.
                    do
                    {
                        bytesRead = fs.Read(buffer, 0, bufferSize);

                        requestStream.Write(buffer, 0, bytesRead);

                    } while (bytesRead != 0);

                    requestStream.Flush();
                }

                // Getting the response completes the transfer, so success is printed only after
                // the server's reply carries no error status.
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    var result = new Result<string>(true, null, file);
                    Console.WriteLine(result.JsonResult);
                }
            }
            catch (WebException ex)
            {
                var result = new Result<string>(false, ex.Status.ToString(), ex.Message+":"+file);
                Console.WriteLine(result.JsonResult);
            }
            finally
            {
                if (request != null)
                    request.Abort();
            }
        }

        /// <summary>
        /// Deletes every file name the folder listing returns and prints one result. A failure
        /// stops the loop, and files deleted before it stay deleted.
        /// </summary>
        public void DeleteFiles(string folderpath)
        {
            FtpWebRequest request = null;
            try
            {
                // Listing with isDeleteFiles true suppresses its own success output and appends
                // folderpath to _host, which the loop below builds on.
                var list = ListDirectoryDetails(folderpath, true);
                if (list == null)
                {
                    var res = new Result<string>(false, null, null);
                    Console.WriteLine(res.JsonResult);
                    return;
                }
                // ListDirectoryDetails adds only File entries, so this filter keeps them all.
                var files = list.Where(f => f.FileType == FileType.File).ToList();

                var host = _host;

                foreach (var item in files)
                {
                    // Joins with %5c, the percent-encoded backslash, which matches the separator
                    // the listing names are cut on; base "server/dir" and file "a.txt" give
                    // "server/dir%5ca.txt".
                    _host = host + "%5c" + item.FileName;
                    request = InitializeFtpRequestObject();
                    request.Method = WebRequestMethods.Ftp.DeleteFile;
                    using (var response = (FtpWebResponse)request.GetResponse())
                    {
                        response.Close();
                        request.Abort();
                        Thread.Sleep(2);
                    }
                }

                var result = new Result<string>(true, null, null);
                Console.WriteLine(result.JsonResult);
            }
            catch (WebException ex)
            {
                // _host still names the file whose delete failed, so the message points at it.
                var result = new Result<string>(false, Convert.ToString(ex.Status), ex.Message+":"+_host);
                Console.WriteLine(result.JsonResult);
            }
            finally
            {
                if (request != null)
                    request.Abort();
            }
        }

        /// <summary>
        /// Downloads the file that _host already names, unchanged since construction, and prints
        /// its content.
        /// </summary>
        public void DownloadFile()
        {
            MemoryStream ms = null;
            FtpWebResponse response = null;
            Stream stream = null;
            FtpWebRequest request = null;
            try
            {
                request =InitializeFtpRequestObject();
                request.Method = WebRequestMethods.Ftp.DownloadFile;

                response = (FtpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();

                ms = new MemoryStream();
                byte[] buffer = new byte[256];
                int size;
                // Buffers the whole file in memory before choosing how to encode it.
                while ((size = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, size);
                }

                // The extension check runs on the lowercased full host string, so "logo.PNG" is
                // sent as base64, while anything else, such as a .txt file, is sent as UTF-8 text.
                if (new[] { ".jpg", ".jpeg", ".png", ".gif", ".tiff" }.Any(x => _host.ToLower().EndsWith(x)))
                {
                    var data = Convert.ToBase64String(ms.ToArray());

                    // ErrorMessage holds the number of bytes downloaded.
                    var result = new Result<string>(true, data, Convert.ToString(ms.Length));
                    Console.WriteLine(result.JsonResult);
                }
                else
                {
                    var data = Encoding.UTF8.GetString(ms.ToArray());

                    var result = new Result<string>(true, data, Convert.ToString(ms.Length));
                    Console.WriteLine(result.JsonResult);
                }


            }
            catch (WebException ex)
            {
                var result = new Result<string>(false, Convert.ToString(ex.Status), ex.Message);
                Console.WriteLine(result.JsonResult);
            }
            finally
            {
                if (request != null)
                    request.Abort();
                if (ms != null)
                    ms.Close();
                if (stream != null)
                    stream.Close();
                if (response != null)
                    response.Close();
            }
        }
    }
}

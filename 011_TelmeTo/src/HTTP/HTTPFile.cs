/*
 * Downloads a file over HTTP into a local path, in one of two ways. The static call appends the
 * whole response body to a destination file. The instance call is bound to an SSFile and resumes
 * from SSFile.BytesDownloaded with a Range request. The instance loop reads 1 MiB chunks, appends
 * them and updates the SSFile's byte count, speed and status after each chunk; it stops on
 * cancellation or on a size check that deletes the file. A 416 reply to the range deletes the
 * partial file and fetches the whole file again from byte 0, and success is judged by comparing
 * FileSize with the size of the file on disk.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Threading;

namespace TelmeTo.HTTP
{
    public class HTTPFile
    {
        /// <summary>
        /// Supplies the source URL, destination path, BytesDownloaded resume offset, FileSize and
        /// DownloadCanceled flag, and receives Error, Stopped, speed and status updates from the
        /// instance download.
        /// </summary>
        SSFile SSFile;

        public event      UploadProgressEventHandler UploadProgress;
        public delegate   void UploadProgressEventHandler(
                                long nPosition,
                                long nLength,
                                int nPercentage);
        public event      UploadFinishedEventHandler UploadFinished;
        public delegate   void UploadFinishedEventHandler(bool bSuccess);

        public event      DownloadProgressEventHandler DownloadProgress;
        public delegate   void DownloadProgressEventHandler(
                                long nPosition,
                                long nLength,
                                int nPercentage);

        public event      DownloadFinishedEventHandler DownloadFinished;
        public delegate   void DownloadFinishedEventHandler(bool bSuccess);

        /// <summary>
        /// LogEvent invokes this without a null check, so the handler passed to the constructor is
        /// expected to be non-null.
        /// </summary>
        public event      SSManifest.LogEventHandler FireLogEvent;

        public HTTPFile(SSFile ssfile, SSManifest.LogEventHandler logevent)
        {
            SSFile = ssfile;
            FireLogEvent += logevent;
        }

        void LogEvent(string strEvent)
        {
            FireLogEvent(strEvent);
        }

        /// <summary>
        /// Starts or resumes the download of the bound SSFile from its DownloadSourcePath.
        /// </summary>
        public bool Download()
        {
            return Download(SSFile.DownloadSourcePath);
        }

        /// <summary>
        /// This downloads a simple HTTP URL, it is quite barebones in terms of HTTP compliance.
        /// </summary>
        /// <param name="SourceURL">Url of file to download</param>
        /// <param name="strDestinationFilePath">Where to put the downloaded file on local disk</param>
        public static bool Download(string SourceURL, string strDestinationFilePath, SSManifest.LogEventHandler LogEvent)
        {

            // Declared outside the try so that the catch and finally blocks can close whichever of
            // them were actually opened.
            WebResponse response = null;
            Stream stream = null;
            FileStream fs = null;

            try
            {
                // FileMode.Append creates the file if it is missing and otherwise writes at its
                // end, so an existing file at this path is extended, not replaced.
                fs = new FileStream(strDestinationFilePath, FileMode.Append);

                var request = (HttpWebRequest)WebRequest.Create(SourceURL);
                // NoCacheNoStore makes the request skip any cached copy and keeps the response out
                // of the cache.
                var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                request.CachePolicy = noCachePolicy;
                // The 30000 ms (30 s) limit applies to GetResponse; reads on the response stream
                // are governed by ReadWriteTimeout instead.
                request.Timeout = 30000;

                response = request.GetResponse();
                stream = response.GetResponseStream();

                // The chunk buffer is 1024 × 1024 bytes. Read may return fewer bytes than that,
                // and only numBytesRead bytes are written.
                int len = 1048576; // megabyte

                var bytes = new Byte[len];
                int numBytesRead = 0;
                do
                {
                    numBytesRead = stream.Read(bytes, 0, len);
                    // The 10 ms pause and SSManifest.DoEvents run after every read, including the
                    // final zero-byte one. A 100 MB body therefore spends at least about one
                    // second sleeping across its 100 or more reads.
                    Thread.Sleep(10);
                    SSManifest.DoEvents();
                    if (numBytesRead > 0)
                    {
                        fs.Write(bytes, 0, numBytesRead);
                        // Flushing after each chunk puts the data on disk as it arrives.
                        fs.Flush();
                    }
                } while (numBytesRead > 0);
                // Reached once Read returns 0, which marks the end of the response body.
                fs.Close();
                return true;
            }
            catch (Exception e)
            {
                // On any failure the message is logged if a handler was given, and the partial
                // file is closed and deleted. False is returned whether or not the delete
                // succeeds.
                if(LogEvent!=null)
                    LogEvent($"Exception in HTTPFile.Download(): {e.Message}");

                if (fs != null)
                    fs.Close();
                try
                {
                    File.Delete(strDestinationFilePath);
                }
                catch (Exception e2)
                {
                    if (strDestinationFilePath.EndsWith("tmp"))
                        return false;// signal caller we have failed
                }
                return false;
            }
            finally
            {
                // Runs after both the success path and the failure path. Closing an already closed
                // stream has no effect, so the repeated fs.Close is harmless; errors while closing
                // are only logged.
                try
                {
                    if (stream != null)
                        stream.Close();
                    if (response != null)
                        response.Close();
                    if (fs != null)
                        fs.Close();
                }
                catch (Exception e2)
                {
                    LogEvent?.Invoke($"Exception(2) in HTTPFile.Download(): {e2.Message}");
                }
            }
            
            return true;

        }
        /// <summary>
        /// Instance download that resumes at SSFile.BytesDownloaded. It returns whether the file on
        /// disk ends up exactly SSFile.FileSize bytes long.
        /// </summary>
        public bool Download(string strURL)
        {

            // Clears any earlier error, so afterwards Error reflects only this attempt.
            SSFile.Error = null;

            WebResponse response = null;
            Stream stream = null;
            int len = 1024 * 1024 ; // megabyte
            // Opened in Append mode so bytes already on disk stay and new ones follow them.
            // FileShare.Read lets other readers open the file during the transfer. Because this
            // line is outside the try, a failure to open the file propagates to the caller instead
            // of being stored in Error.
            FileStream fs = new FileStream(SSFile.DownloadDestinationPath, FileMode.Append, FileAccess.Write, FileShare.Read, len);

            try
            {
                
                var request = (HttpWebRequest)WebRequest.Create(strURL);
                request.Timeout = 30000;

                // Asks for bytes from BytesDownloaded to the end. For example, with 3,145,728
                // bytes already counted the server is asked for bytes=3145728-, and the reply is
                // appended after them.
                request.AddRange((int)SSFile.BytesDownloaded);
                response = request.GetResponse();
                stream = response.GetResponseStream();


                var bytes = new Byte[len];
                int numBytesRead = 0;
                do
                {
                    numBytesRead = stream.Read(bytes, 0, len);
                    Thread.Sleep(10);
                    SSManifest.DoEvents();
                    if (numBytesRead > 0)
                    {
                        fs.Write(bytes, 0, numBytesRead);
                        fs.Flush();
                        
                        // The counter grows with each written chunk, so a later call sends its
                        // Range from this point.
                        SSFile.BytesDownloaded += numBytesRead;
                        SSFile.SpeedCalcEntry(numBytesRead);
                        SSFile.UpdateFileStatus(); 
                    }
                    // BAD FILE DOWNLOAD TEST
                    if (SSFile.FileSize == -1)
                    {
                        // With an unknown size (-1), the download counts as bad if no bytes have
                        // been counted after a read. The file is then deleted and the loop exits.
                        if (SSFile.BytesDownloaded == 0)
                        {
                            LogEvent("Bad file download: BytesDownloaded is 0 when FileSize -1");
                            fs.Close();
                            File.Delete(SSFile.DownloadDestinationPath);
                            break;
                        }
                    }
                    else if (SSFile.FileSize > 0 && SSFile.BytesDownloaded > SSFile.FileSize)
                    {
                        // For example, an expected FileSize of 1000 with 1200 bytes counted means
                        // more data arrived than expected. The file is deleted and the loop ends.
                        LogEvent("Bad file download: BytesDownloaded is greater than FileSize expected");
                        fs.Close();
                        File.Delete(SSFile.DownloadDestinationPath);
                        break;
                    }

                    // Checked after every chunk. The partial file is kept and Stopped is set, so a
                    // later call can resume from BytesDownloaded.
                    if (SSFile.DownloadCanceled)
                    {
                        SSFile.Stopped = true;
                        break;
                    }
                } while (numBytesRead > 0);

            }
            catch (WebException wex) when (wex.Response is HttpWebResponse hwr && hwr.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // 416: the server's copy of the file does not extend to BytesDownloaded.
                // Don't trust what's on disk — restart this file from byte 0.
                LogEvent("416 Range Not Satisfiable — restarting download from byte 0");
                // fs is closed and nulled first so the file can be deleted and then recreated
                // below with FileMode.Create. Errors during this cleanup are ignored.
                try { fs.Close(); } catch { }
                fs = null;
                try { File.Delete(SSFile.DownloadDestinationPath); } catch { }
                // Resetting the counter keeps BytesDownloaded in step with the now empty file.
                SSFile.BytesDownloaded = 0;
                try { if (wex.Response != null) wex.Response.Close(); } catch { }

                try
                {
                var request416 = (HttpWebRequest)WebRequest.Create(strURL);
                request416.Timeout = 30000;
                // no AddRange — fetch the whole file
                fs = new FileStream(SSFile.DownloadDestinationPath, FileMode.Create, FileAccess.Write, FileShare.Read, len);
                response = request416.GetResponse();
                stream = response.GetResponseStream();

                // The same chunked loop as the ranged pass, but without the size checks;
                // cancellation still stops it.
                var bytes416 = new Byte[len];
                int numBytesRead416 = 0;
                do
                {
                    numBytesRead416 = stream.Read(bytes416, 0, len);
                    Thread.Sleep(10);
                    SSManifest.DoEvents();
                    if (numBytesRead416 > 0)
                    {
                        fs.Write(bytes416, 0, numBytesRead416);
                        fs.Flush();
                        SSFile.BytesDownloaded += numBytesRead416;
                        SSFile.SpeedCalcEntry(numBytesRead416);
                        SSFile.UpdateFileStatus();
                    }
                    if (SSFile.DownloadCanceled) { SSFile.Stopped = true; break; }
                } while (numBytesRead416 > 0);
                }
                catch (Exception e416)
                {
                    // A failure during the restart is recorded in Error, not thrown.
                    SSFile.Error = e416.Message;
                }
            }
            catch (Exception e)
            {
                // Any other failure is stored in Error, including HTTP error statuses that
                // GetResponse throws as WebException. The method still returns the size comparison
                // below.
                SSFile.Error = e.Message;
            }
            finally
            {
                // DownloadFinished is raised with true whatever the outcome when this point is
                // reached, so subscribers must check Error or the return value. Exceptions here
                // are swallowed.
                try
                {
                    fs.Close();
                    if (stream != null)
                        stream.Close();
                    if (response != null)
                        response.Close();
                    if (fs != null)
                        fs.Close();
                    if (DownloadFinished != null)
                        DownloadFinished(true);
                }
                catch
                { }
            }

            // For example, an expected size of 5,000,000 with 3,000,000 bytes on disk after a
            // cancel returns false, and the next call resumes at 3,000,000.
            return (SSFile.FileSize == TelmeTo.SSFile.GetFileSize(SSFile.DownloadDestinationPath));
        }




    }


}

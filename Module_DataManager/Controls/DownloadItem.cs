/*
 * Downloads one file from a file server in fixed-size byte segments, then checks it and installs
 * it at its target path. StartDownload either finishes at once, when the target already has the
 * expected write time and length, or starts a chain. In that chain DownloadNextByteSegment fetches
 * one segment on a BackgroundWorker, and the completion handler writes it into a temp file and
 * calls DownloadNextByteSegment again. A failed segment raises RetryCount and re-enters the chain
 * through a 5-second DispatcherTimer. After the last segment the temp file is unzipped if needed,
 * compared by MD5 and moved into place, and DownloadCompleteEvent is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Module_DataManager.HelperCode;
using System.Windows.Threading;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using CommonLib.HelperCode;
using ClientLib;
using Microsoft.Win32;
using Module_DataManager.DownloadCode;
using System.Windows.Controls;
using SolneNex;

namespace Module_DataManager.Controls
{
	public class DownloadItem : INotifyPropertyChanged
	{
	    /// <summary>
	    /// Calls DownloadNextByteSegment 5 seconds after a failed segment. It is enabled only while
	    /// a retry is pending, and the tick handler switches it off again, so each failure gives a
	    /// single retry.
	    /// </summary>
	    System.Windows.Threading.DispatcherTimer RetryTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Raised when the item has finished. That is either at once from StartDownload when the
        /// target already matches, or after the final segment is handled, whether or not the MD5
        /// check passed or saving threw.
        /// </summary>
        public event DownloadCompleteEventHandler DownloadCompleteEvent;
        public delegate void DownloadCompleteEventHandler(object sender, EventArgs e);

        private class ResponseData
        {
            public GetResponseDel del { get; set; }
            public string responseString { get; set; }
        }

        private delegate object GetResponseDel(HttpWebRequest hr);

        /// <summary>
        /// Creates an item with nothing downloaded yet. BytesExpected starts as the caller's size
        /// and is later replaced by the length each received chunk reports. The temp file name is
        /// chosen here, so every segment of this item is written into the same file.
        /// </summary>
        public DownloadItem(long fileId, long downloadSize, DateTime lastModified, string targetFilename, Uri sourceUri, CookieContainer storedCookies)
    	{
            FileId = fileId;
    	    DownloadSize = downloadSize;
            LastModified = lastModified;
    	    TargetFilename = targetFilename;
    	    SourceUri = sourceUri;
            StoredCookies = storedCookies;
            BytesTransferred = 0;
            BytesExpected = DownloadSize;
            RetryCount = 0;
            RetryCountMax = 10;
            DownloadedTempFilename = SolneNex.BRIRORENFileServerHelpers.GetTempFileName("BrirorenDownloadItem_");
            RetryTimer.Interval = new TimeSpan(0, 0, 5);
            RetryTimer.Tick += RetryTimer_Tick;
            RetryTimer.IsEnabled = false;
    	}

        private void RetryTimer_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("Retry #" + RetryCount + " - " + TargetFilename);
            // Disabled before the next attempt so the timer fires only once per failure; a new
            // failure enables it again.
            RetryTimer.IsEnabled = false;
            DownloadNextByteSegment();
        }

        public long FileId { get; set; }
        public string TargetFilename { get; set; }
        public string Filename
        {
            get { return Path.GetFileName(TargetFilename); }
        }
        public string DownloadedTempFilename { get; set; }

	    public long DownloadSize { get; set; }
        public DateTime LastModified { get; set; }
        public string MD5Hash { get; set; }
        public bool IsZipped { get; set; }
        public Uri SourceUri { get; set; }
    
        /// <summary>
        /// Bytes requested per call through the len query value, which also sets how many requests
        /// a file needs: 25,000 bytes at 10,000 per segment takes 3.
        /// </summary>
        private int _segmentBytes = 10000;
        public int SegmentBytes
        {
            get { return _segmentBytes; }
            set 
            { 
                _segmentBytes = value;
                OnPropertyChanged("SegmentBytes");
            }
        }

        public int RetryCount { get; set; }
        public int RetryCountMax { get; set; }

        public long BytesTransferred { get; set; }

        public long BytesExpected { get; set; }

	    /// <summary>
	    /// Share of BytesExpected received so far, e.g. 2,500 of 10,000 bytes gives 25.0. A
	    /// BytesExpected of 0 returns 0 instead of dividing by zero. Being computed, it has no
	    /// notifying setter, so callers raise PropertyChanged for it by name.
	    /// </summary>
	    public double PercentCompleted
	    {
            get 
            {
                if (BytesExpected == 0)
                    return 0.0;

                return (100.0*this.BytesTransferred/this.BytesExpected); 
            }
	    }

        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { _statusMessage = value; OnPropertyChanged("StatusMessage");}
        }

        private string _pauseButtonText = "Pause";
        public string PauseButtonText
        {
            get { return _pauseButtonText; }
            set { _pauseButtonText = value; OnPropertyChanged("PauseButtonText"); }
        }

        private TransferStatusMessages _downloadStatus;
        public TransferStatusMessages DownloadStatus
        {
            get { return _downloadStatus; }
            set 
            { 
                _downloadStatus = value; 
                OnPropertyChanged("DownloadStatus");

                // Keeps the button caption in step with the state: Paused offers Resume,
                // InProgress offers Pause and Error offers Retry. Other states keep the previous
                // caption.
                switch (DownloadStatus)
                {
                    case TransferStatusMessages.Paused:
                        PauseButtonText = "Resume";
                        break;

                    case TransferStatusMessages.InProgress:
                        PauseButtonText = "Pause";
                        break;

                    case TransferStatusMessages.Error:
                        PauseButtonText = "Retry";
                        break;

                    default:
                        break;
                }
            }
        }

        public CookieContainer StoredCookies { get; set; }

        /// <summary>
        /// Skips the transfer and reports completion synchronously when TargetFileIsIdentical
        /// holds. Otherwise it marks the item InProgress before the first segment, so the pause and
        /// cancel checks in DownloadNextByteSegment see that state.
        /// </summary>
        public void StartDownload()
        {
            if (TargetFileIsIdentical())
            {
                DownloadStatus = TransferStatusMessages.Complete;
                // BytesTransferred has no notifying setter, so the change is announced by name on
                // the next lines.
                this.BytesTransferred = this.DownloadSize;
                
                OnPropertyChanged("BytesTransferred");
                OnPropertyChanged("PercentCompleted");
                
                if (DownloadCompleteEvent != null)
                    DownloadCompleteEvent(this, new EventArgs());
            }
            else
            {
                DownloadStatus = TransferStatusMessages.InProgress;

                // Start the chain of downloading byte chunks
                DownloadNextByteSegment();
            }
        }

        /// <summary>
        /// Treats the target as already downloaded only when its last write time equals
        /// LastModified and its length equals DownloadSize. The install path stamps the file with
        /// LastModified so a later run can match it.
        /// </summary>
        private bool TargetFileIsIdentical()
        {
            // Check if the file exists and the date is correct -- no need to download if it's already there
            FileInfo fi = new FileInfo(TargetFilename);

            if (fi.LastWriteTime == LastModified && fi.Length == DownloadSize)
                return true;

            return false;
        }

        // This downloads a series of byte segments with a callback when each finishes.
        private void DownloadNextByteSegment()
        {
            // Announced here because the completion handler changes BytesTransferred without
            // notification, and this method runs after every received segment.
            OnPropertyChanged("BytesTransferred");
            OnPropertyChanged("PercentCompleted");

            int segmentIndex = -1;
            // Segments still left, rounded up. With 25,000 expected, 20,000 transferred and 10,000
            // per segment, 5,000/10,000 is 0.5, which rounds up to 1, so one more request is made.
            // It is used only as the above-zero test below.
            segmentIndex = (int)Math.Ceiling((BytesExpected - BytesTransferred) / (double)SegmentBytes);
                        
            // Only download a diminishing number of segments as you get near the end and ones that don't exist
            if ((BytesExpected == 0) || ((segmentIndex > 0)
                && (BytesTransferred < BytesExpected)
                && (DownloadStatus != TransferStatusMessages.Paused)
                && (DownloadStatus != TransferStatusMessages.Cancelled) 
                && (RetryCount <= 3))) // Stop auto retry after 3
            {
                // Shows progress in units of 1,000 bytes, e.g. 12,345 of 50,000 bytes reads "12 /
                // 50kB".
                StatusMessage = Math.Round(BytesTransferred/1000.0)
                                + " / " + Math.Round(BytesExpected/1000.0) + "kB";

                // Start a worker thread dedicated to download a chunk file
                var localTransferred = BytesTransferred;
                // The current count is the start offset, so each request begins exactly where the
                // received bytes end.
                DownloadByteSegment(localTransferred);
            }

            // Checked after the download branch. Once a fourth failure has been counted, the next
            // timer tick lands here and marks the item as failed instead of requesting again.
            if (RetryCount > 3)
            {
                StatusMessage = "Error: Retry count exceeded";
                DownloadStatus = TransferStatusMessages.Error;
                OnPropertyChanged("DownloadStatus");
                OnPropertyChanged("StatusMessage");
            }

        }

        /// <summary>
        /// Fetches the segment starting at startByte on a BackgroundWorker. RunWorkerCompleted then
        /// writes it, schedules a retry, or finishes the item.
        /// </summary>
        private void DownloadByteSegment(long startByte)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (o, args) =>
            {
                try
                {
                    // The server receives the file id, start offset and segment length as query
                    // values appended to SourceUri, e.g. start=20000&len=10000 for the third
                    // 10,000-byte segment.
                    var sourceUri = new Uri(SourceUri + "?id=" + FileId + "&start=" + startByte.ToString() 
                        + "&len=" + SegmentBytes);

                    DownloadCode.DownloadObject downloadObject = new DownloadCode.DownloadObject(1, sourceUri);

                    downloadObject.AssociatedCookies = StoredCookies;
                    DownloadCode.Download download = new DownloadCode.Download();
                    bool ok = download.DownloadNow(ref downloadObject);

                    // Success yields the raw serialized bytes. A false return, or a DownloadResult
                    // from the catch blocks, marks the attempt as failed, because the completion
                    // handler accepts only a byte array.
                    if (ok)
                        args.Result = downloadObject.FullStreamBytes;
                    else
                        args.Result = false;

                    return;
                }
                catch (IOException ex)
                {
                    args.Result = new DownloadResult()
                    {
                        Result = ex.Message,
                    };
                    Console.WriteLine(ex.Message);
                }
                catch (Exception ex)
                {
                    args.Result = new DownloadResult()
                    {
                        Result = ex.Message,
                    };
                    Console.WriteLine(ex.Message);
                }

            };

            // Runs through the synchronization context captured when RunWorkerAsync was called.
            // When the worker is started from the dispatcher thread, the property changes and
            // MessageBox calls here happen on that thread.
            worker.RunWorkerCompleted += (s, args) =>
            {
                // Any result other than a byte array counts as a failed attempt. The retry counter
                // rises and the timer re-enters DownloadNextByteSegment after its interval, and
                // that method gives up once the counter passes 3.
                if (!(args.Result is byte[]))
                {
                    RetryCount++;
                    // try again...
                    RetryTimer.IsEnabled = true;
                    return;
                }

                FileChunk fileChunk;
                // Works via binary in-memory with a stream, using a custom deserializer to avoid restrictive defaults
                fileChunk = DeserializeObject<FileChunk>(new MemoryStream((byte[])args.Result));


                // Progress grows by the length the chunk reports, not by the size requested, so a
                // short final segment is counted exactly.
                BytesTransferred += fileChunk.ChunkLength;
                BytesExpected = fileChunk.FileLength; // Again needed becaue the FileChunk has the total length


                // OpenOrCreate keeps the bytes from earlier segments, and each chunk is written at
                // the offset the server reports. The temp file is therefore assembled by position
                // rather than by arrival order.
                using (var dataStream = new FileStream(DownloadedTempFilename, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    dataStream.Position = fileChunk.StartByte;
                    dataStream.Write(fileChunk.Chunk, 0, fileChunk.Chunk.Length);
                }

                // If the last one is a zipped file, the MD5 comes over with it...
                if (fileChunk.MD5Hash != null)
                {
                    // The hash and zip flag are taken only from a chunk that carries a hash;
                    // chunks without one leave the earlier values in place.
                    MD5Hash = fileChunk.MD5Hash;
                    IsZipped = fileChunk.IsZipped;
                }

                // Keep going until the requested file has been completely downloaded
                if (BytesExpected > BytesTransferred) 
                {
                    DownloadNextByteSegment();
                    return;
                }

                // Or, if it's all downloaded, run the completion action
                DownloadStatus = TransferStatusMessages.Complete;

                // Set the filename to match the real one in case the file was zipped
                // Then unzip into the targetfilename and delete the temp one if it was zipped

                try
                {
                    if (IsZipped)
                    {
                        // The decompressed data goes to a new temp file. The compressed file is
                        // deleted and the name switched, so the hash check and the move below work
                        // on the unzipped file.
                        string newTempFilename = SolneNex.BRIRORENFileServerHelpers.Decompress(DownloadedTempFilename);
                        File.Delete(DownloadedTempFilename);
                        DownloadedTempFilename = newTempFilename;
                    }

                    // Check the hash to make sure what was downloaded is correct
                    if (SolneNex.BRIRORENFileServerHelpers.GetMD5HashFromFile(DownloadedTempFilename) == MD5Hash)
                    {
                        // An existing target is removed first because File.Move does not
                        // overwrite.
                        if (File.Exists(TargetFilename))
                            File.Delete(TargetFilename);

                        // If the path to the target file doesn't exist, create it...
                        if (!Directory.Exists(Path.GetDirectoryName(TargetFilename)))
                            Directory.CreateDirectory(Path.GetDirectoryName(TargetFilename));

                        File.Move(DownloadedTempFilename, TargetFilename);
                        // Stamping the server's LastModified lets TargetFileIsIdentical skip this
                        // file on a later StartDownload.
                        File.SetLastWriteTime(TargetFilename, LastModified);
                    }
                    else
                    {
                        // On a hash mismatch the temp file stays where it is and the target is
                        // left untouched; the completion event still fires below.
                        MessageBox.Show("The below file does not appear to have all the same contents as the one that should" +
                                        " have been downloaded (Error in MD5Hash) so it was not saved. You may want to try" +
                                        " downloading again to see if it was just a temporary glitch..." + Environment.NewLine + 
                                        Environment.NewLine + TargetFilename);
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem saving " + TargetFilename 
                                    + Environment.NewLine + Environment.NewLine + ex.Message);
                }

                if (DownloadCompleteEvent != null)
                    DownloadCompleteEvent(this, new EventArgs());
            };

            worker.RunWorkerAsync();
        }



        object GetResponse(HttpWebRequest hr)
        {
            try
            {
                return hr.GetResponse();
            }
            catch (WebException wEx)
            {
                return wEx;
            }
        }

        void EndGetResponse(IAsyncResult res)
        {
            var data = (ResponseData)res.AsyncState;
            var del = data.del;
            var rs = del.EndInvoke(res);

            if (rs.GetType().ToString() == "System.Net.HttpWebResponse")
            {
                var wr = (WebResponse)rs;
                data.responseString = new StreamReader(wr.GetResponseStream()).ReadToEnd();
            }
            else
            {
                var webEx = (WebException)rs;
                data.responseString = webEx.Message;
            }
        }


        string MimeType(string filename)
        {
            string mime = "application/octetstream";
            string ext = Path.GetExtension(filename).ToLowerInvariant();
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(ext);
            if ((rk != null) && (rk.GetValue("Content Type") != null))
                mime = rk.GetValue("Content Type").ToString();
            return mime;
        }


        /// <summary>
        /// Reads one object of type T with BinaryFormatter and closes the stream whether or not
        /// that succeeds. The binder limits which types the data may name, and any other type makes
        /// Deserialize throw a SerializationException, which is passed on to the caller.
        /// </summary>
        public T DeserializeObject<T>(MemoryStream memStr)
        {
            var formatter = new BinaryFormatter();

            // Prevent deserializing unknown objects...
            formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
            formatter.Binder = new RestrictedTypeBinder(typeof(T).Assembly);

            //Deserialize the object at the resource path and cast it to the object type  
            try
            {
                return (T)formatter.Deserialize(memStr);
            }
            catch (Exception)
            {

                throw;
            }
            finally
            {
                memStr.Close();
            }
        }

        // Only allows the expected types and simple system types to be deserialized
        private sealed class RestrictedTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Types from the assembly whose simple name matches this one, which is the assembly
            /// defining T, are resolved without further checks.
            /// </summary>
            private readonly Assembly _allowedAssembly;

            public RestrictedTypeBinder(Assembly allowedAssembly)
            {
                _allowedAssembly = allowedAssembly;
            }

            /// <summary>
            /// Matches by simple assembly name, so version and key in the stored name are ignored.
            /// Core-library types pass only if IsSafeSystemType accepts them, so a List&lt;int&gt;
            /// is refused because it is neither primitive, enum nor one of the listed types. A
            /// refused or unresolvable name throws instead of returning null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string simpleName = new AssemblyName(assemblyName).Name;
                Type type = null;

                if (simpleName == _allowedAssembly.GetName().Name)
                {
                    type = _allowedAssembly.GetType(typeName);
                }
                else if (simpleName == typeof(object).Assembly.GetName().Name)
                {
                    type = typeof(object).Assembly.GetType(typeName);
                    if (type != null && !IsSafeSystemType(type))
                        type = null;
                }

                if (type == null)
                    throw new SerializationException("Unexpected type in downloaded data: " + typeName);

                return type;
            }

            /// <summary>
            /// Unwraps arrays of any nesting down to their element type, so int[] and string[][]
            /// pass while object[] does not.
            /// </summary>
            private static bool IsSafeSystemType(Type type)
            {
                while (type.IsArray)
                    type = type.GetElementType();

                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                       || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }



    //*********************************************************************

    #region PropertyChanged Notifications

	    public event PropertyChangedEventHandler PropertyChanged;

	    private void OnPropertyChanged(String propName)
	    {
	        if (this.PropertyChanged != null)
	        {
	            this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
	        }
	    }

    #endregion PropertyChanged Notifications

	}

    /// <summary>
    /// Carries a text result in place of downloaded bytes: the worker stores an exception message
    /// in Result and leaves the other fields at their empty-text and -1 defaults.
    /// </summary>
    public class DownloadResult
    {
        public string Result = string.Empty;
        public string Filename = string.Empty;
        public int FolderId = -1;
        public int Bytes = -1;
        public int Id = -1;
        public List<KeyValuePair<int, string>> NewFolders = new List<KeyValuePair<int, string>>();
    }
}

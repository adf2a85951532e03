/*
 * Uploads one local file to a web endpoint in segments, each sent as a multipart POST on a
 * BackgroundWorker, and exposes progress, status and pause-button text for data binding.
 * StartUpload skips the upload, compresses the file or keeps it as is, hashes the bytes to be
 * sent, then calls UploadNextByteSegment. That method reads the range starting at BytesTransferred
 * and hands it to UploadByteSegment, whose worker posts it and parses the text reply into an
 * UploadResult. The completion handler then advances the offset and sends the next segment,
 * schedules a retry, or finishes and raises UploadCompleteEvent, so only one segment is ever in
 * flight.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Module_DataManager.Controls.OnlineFileExplorer.ViewModel;
using Module_DataManager.HelperCode;
using SolneNex;

namespace Module_DataManager.Controls
{
    public class UploadItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after the last segment is acknowledged with the server's parsed result, or
        /// straight away with a locally built result when the target already matches.
        /// </summary>
        public event UploadCompleteEventHandler UploadCompleteEvent;

        /// <summary>
        /// With the default 10000, a 25000-byte file goes out as bytes 0–9999, 10000–19999 and
        /// 20000–24999, provided the server acknowledges each range in full.
        /// </summary>
        private int _segmentBytes = 10000;
        /// <summary>
        /// Enabled only after a failed segment, and it switches itself off on each tick, so it
        /// works as a one-shot five-second delay before resending; it ticks on the dispatcher
        /// thread that created the item.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer RetryTimer = new System.Windows.Threading.DispatcherTimer();
        private string _statusMessage = String.Empty;
        private TransferStatusMessages _uploadStatus;
        private string _pauseButtonText = "Pause";
        private FileInfo _sourceFile;
        private long _targetFolderId;
        private Uri _targetUri;
        private string _path;

        /// <summary>
        /// targetFolder must be non-null because its Path and Id are read here; targetFile may be
        /// null, which TargetFileIsIdentical treats as no existing copy. The timer starts disabled
        /// and nothing is sent until StartUpload is called.
        /// </summary>
        public UploadItem(FileInfo fileInfo, OnlineObjectViewModel targetFolder, 
            OnlineObjectViewModel targetFile, string pathStem, Uri targetUri, CookieContainer storedCookies)
        {
            _sourceFile = fileInfo;
            PathStem = pathStem;
            _path = targetFolder.Path;
            _targetUri = targetUri;
            _targetFolderId = targetFolder.Id;
            TargetFile = targetFile;
            StoredCookies = storedCookies;

            // A new GUID is sent as the Id field with every segment, so all requests for this item
            // carry the same value.
            Id = Guid.NewGuid().ToString();
            BytesTransferred = 0;
            RetryCount = 0;
            RetryCountMax = 10;

            RetryTimer.Interval = new TimeSpan(0, 0, 5);
            RetryTimer.Tick += RetryTimer_Tick;
            RetryTimer.IsEnabled = false;
        }

        /// <summary>
        /// Resends the segment at the unchanged BytesTransferred, because a failed reply leaves the
        /// offset where it was.
        /// </summary>
        private void RetryTimer_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("Retry #" + RetryCount + " - " + _sourceFile.FullName);
            // Switched off before resending so the timer cannot tick again while this attempt is
            // still running.
            RetryTimer.IsEnabled = false;
            UploadNextByteSegment();
        }

        public string Id { get; set; }
        public string Path { get { return _path; } set { _path = value; } }
        public string PathStem { get; set; }
        public FileInfo SourceFile { get { return _sourceFile; } set { _sourceFile = value; } }
        public OnlineObjectViewModel TargetFile { get; set; }
        /// <summary>
        /// The file whose bytes are actually sent, either the source file or a temporary compressed
        /// copy; StartUpload sets it and every segment reads from it.
        /// </summary>
        public FileInfo FileToUpload { get; set; }
        public bool FileToUploadIsZipped { get; set; }
        /// <summary>
        /// Reports the source file's size, not FileToUpload's, so it differs from the number of
        /// bytes sent when the file was compressed.
        /// </summary>
        public long FileToUploadSize { get { return _sourceFile.Length; } }
        public string MD5Hash { get; set; }

        public string Filename { get { return System.IO.Path.GetFileName(_sourceFile.FullName); } }
        public Uri TargetUri { get { return _targetUri; } set { _targetUri = value; } }
        public long TargetFolderId { get { return _targetFolderId; } set { _targetFolderId = value; } }
        public int SegmentBytes { get { return _segmentBytes; } set { _segmentBytes = value; OnPropertyChanged("SegmentBytes"); } }
        public int RetryCount { get; set; }
        public int RetryCountMax { get; set; }
        /// <summary>
        /// Offset of the next byte to send, taken from the length the server last reported. It has
        /// no change notification of its own, so the code raises BytesTransferred and
        /// PercentCompleted explicitly after changing it.
        /// </summary>
        public long BytesTransferred { get; set; }

        /// <summary>
        /// Measured against FileToUpload because BytesTransferred counts bytes of the sent file,
        /// e.g. 2500 of a 10000-byte compressed copy gives 25.0. It reports 0 before a file is
        /// chosen or for an empty file, which avoids dividing by zero.
        /// </summary>
        public double PercentCompleted
        {
            get
            {
                if (FileToUpload == null)
                    return 0;

                if (FileToUpload.Length == 0)
                    return 0;

                return (100.0 * BytesTransferred) / FileToUpload.Length;
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { _statusMessage = value; OnPropertyChanged("StatusMessage"); }
        }

        public string PauseButtonText
        {
            get { return _pauseButtonText; }
            set { _pauseButtonText = value; OnPropertyChanged("PauseButtonText"); }
        }

        /// <summary>
        /// Setting the status also sets the button label: Paused shows Resume, InProgress shows
        /// Pause, and every other state, Waiting included since it equals Pending, shows Restart.
        /// </summary>
        public TransferStatusMessages UploadStatus
        {
            get { return _uploadStatus; }
            set
            {
                _uploadStatus = value;
                OnPropertyChanged("UploadStatus");

                switch (UploadStatus)
                {
                    case TransferStatusMessages.Paused:
                        PauseButtonText = "Resume";
                        break;
                    case TransferStatusMessages.InProgress:
                        PauseButtonText = "Pause";
                        break;
                    case TransferStatusMessages.Error:
                    case TransferStatusMessages.Pending:
                    case TransferStatusMessages.Cancelled:
                    case TransferStatusMessages.Complete:
                        PauseButtonText = "Restart";
                        break;
                }
            }
        }
        /// <summary>
        /// Assigned to every segment request so the server receives the cookies held in this
        /// container.
        /// </summary>
        public CookieContainer StoredCookies { get; set; }

        /// <summary>
        /// BytesTransferred is not reset here, so when this is called again the first segment sent
        /// starts at the offset already acknowledged, while the file choice and the hash are worked
        /// out again.
        /// </summary>
        public void StartUpload()
        {
            // check if file already exists in Online File Tree
            //  lastmodified and length are the same
            //  -> no more retries
            if (TargetFileIsIdentical())
            {
                // Matching last-write time and size count as already uploaded: progress is set to
                // full and an Ok result carrying the existing target's id is raised, with no
                // request sent.
                Console.WriteLine("==== TargetFileIsIdentical " + _sourceFile.FullName);
                UploadStatus = TransferStatusMessages.Complete;
                BytesTransferred = _sourceFile.Length;
                OnPropertyChanged("BytesTransferred");
                OnPropertyChanged("PercentCompleted");
                var result = new UploadResult();
                result.Bytes = _sourceFile.Length;
                result.Modified = _sourceFile.LastWriteTime;
                result.Filename = _sourceFile.Name;
                result.FolderId = _targetFolderId;
                result.Id = TargetFile.Id;
                result.NewFolders = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
                result.Result = "Ok";
                if (UploadCompleteEvent != null)
                {
                    UploadCompleteEvent(this, result);
                }
                return;
            }

            // The compressed form is kept only if it is smaller, e.g. a 5000-byte file that
            // compresses to 5200 bytes is sent as is. A compression failure shows its message and
            // leaves the item in Error without sending.
            if (BRIRORENFileServerHelpers.ShouldBeZipped(_sourceFile.FullName))
            {
                byte[] zipBytes = null;
                try
                {
                    zipBytes = BRIRORENFileServerHelpers.Compress(_sourceFile.FullName);
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(e.Message);
                    UploadStatus = TransferStatusMessages.Error;
                    return;
                }
                if (zipBytes.Length < _sourceFile.Length)
                {
                    // The completion handler deletes this temporary copy once the last segment
                    // succeeds.
                    var tempFilename = BRIRORENFileServerHelpers.GetTempFileName("BrirorenUploadItem_");
                    File.WriteAllBytes(tempFilename, zipBytes);
                    FileToUpload = new FileInfo(tempFilename);
                    FileToUploadIsZipped = true;
                }
                else
                {
                    // fall back to uploading the file as is
                    FileToUpload = _sourceFile;
                    FileToUploadIsZipped = false;
                }
            }
            else
            {
                FileToUpload = _sourceFile;
                FileToUploadIsZipped = false;
            }

            // we need to use the _file that will actually be uploaded
            // in case its compression.
            MD5Hash = BRIRORENFileServerHelpers.GetMD5HashFromFile(FileToUpload.FullName);
            
            // Must be set before the first segment, because UploadNextByteSegment sends nothing
            // while the status is Paused or Cancelled, as it is after a pause.
            UploadStatus = TransferStatusMessages.InProgress;
            UploadNextByteSegment();
        }

        /// <summary>
        /// Returns false when no target object was given; otherwise the timestamp and the byte
        /// count must both match exactly.
        /// </summary>
        private bool TargetFileIsIdentical()
        {
            if (TargetFile != null &&
                _sourceFile.LastWriteTime == TargetFile.Modified &&
                _sourceFile.Length == TargetFile.Size)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Sends at most one segment and then returns. The next call comes from the worker's
        /// completion handler or from the retry timer, so segments go out strictly one after
        /// another.
        /// </summary>
        private void UploadNextByteSegment()
        {
            Console.WriteLine("In UploadNextByteSegment " + _sourceFile.FullName);
            // Raised here because the completion handler has just changed BytesTransferred without
            // notifying.
            OnPropertyChanged("BytesTransferred");
            OnPropertyChanged("PercentCompleted");

            // An empty file always gets one send, even though BytesTransferred is not below its
            // length. Otherwise a segment is sent only while bytes remain, the item is neither
            // Paused nor Cancelled, and RetryCount is at most 3.
            var fileLength = FileToUpload.Length;

            // need to check if both paused and cancelled
            if (fileLength == 0 || 
                (BytesTransferred < fileLength &&
                (UploadStatus != TransferStatusMessages.Paused) && 
                (UploadStatus != TransferStatusMessages.Cancelled) &&
                RetryCount <= 3))
            {
                // Shows rounded kilobytes, e.g. 12345 of 25000 bytes appears as "12 / 25kB".
                StatusMessage = Math.Round(BytesTransferred / 1000.0, 0) + " / " + Math.Round(FileToUpload.Length / 1000.0, 0) + "kB";

                long startByte = BytesTransferred; // we need this variable (not just the property) for the call to UploadByteSegment
                // The end offset is inclusive and clipped to the last byte. For an empty file it
                // becomes -1, which gives a zero-byte segment that is still flagged as the last
                // one.
                long endByte = Math.Min(startByte + SegmentBytes - 1 , fileLength - 1);
                using (FileStream fileStream = new FileStream(FileToUpload.FullName,
                    FileMode.Open,
                    FileAccess.Read))
                {
                    var segment = new byte[endByte - startByte + 1];
                    fileStream.Position = startByte;
                    fileStream.Read(segment, 0, segment.Length);
                    // True when this range reaches the final byte of the file.
                    bool lastSegment = (endByte == fileLength - 1);
                    UploadByteSegment(FileToUpload.FullName, MD5Hash, startByte, endByte, segment, lastSegment);
                    OnPropertyChanged("BytesTransferred");
                    OnPropertyChanged("PercentCompleted");

                }
            }
            // Once a fourth failure has been counted, the upload stops and is marked Error.
            // RetryCount is not reset after a successful segment, so failures add up over the
            // whole file.
            if (RetryCount > 3)
            {
                StatusMessage = "Error: Retry count exceeded";
                UploadStatus = TransferStatusMessages.Error;
                OnPropertyChanged("UploadStatus");
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Builds, sends and parses the request inside DoWork on a worker thread; the progress,
        /// retry and completion steps happen in RunWorkerCompleted.
        /// </summary>
        private void UploadByteSegment(string filename, string mD5Hash,
            long startByte, long endByte, byte[] segment, bool lastSegment)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
            delegate(object o, System.ComponentModel.DoWorkEventArgs args)
            {
                // The path, length and last-write ticks describe the original file even when
                // compressed bytes are sent. StartByte, EndByte and LastSegment place this segment
                // within FileToUpload.
                var nameValueCollection = new System.Collections.Generic.Dictionary<string, string>();
                nameValueCollection.Add("Name", _sourceFile.FullName);
                nameValueCollection.Add("TargetFolderId", _targetFolderId.ToString());
                nameValueCollection.Add("Id", Id);
                nameValueCollection.Add("StartByte", startByte.ToString());
                nameValueCollection.Add("EndByte", endByte.ToString());
                nameValueCollection.Add("LastSegment", lastSegment.ToString());
                nameValueCollection.Add("Zipped", FileToUploadIsZipped.ToString());
                nameValueCollection.Add("LastModified", _sourceFile.LastWriteTime.Ticks.ToString());
                nameValueCollection.Add("Length", _sourceFile.Length.ToString());
                nameValueCollection.Add("PathStem", PathStem);
                nameValueCollection.Add("MD5Hash", mD5Hash);

                try
                {
                    HttpWebRequest wr = WebRequest.Create(_targetUri) as HttpWebRequest;
                    // Built from the current tick count in hexadecimal, so each request gets its
                    // own separator.
                    string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                    wr.ContentType = "multipart/form-data; boundary=" + boundary;
                    wr.Method = "POST";
                    wr.KeepAlive = true;
                    // In milliseconds, about 16.7 minutes for one segment.
                    wr.Timeout = 999999;

                    // Uses the system proxy with the current user's default credentials.
                    var proxy = WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    if (proxy != null)
                        wr.Proxy = proxy;

                    wr.CookieContainer = StoredCookies;

                    byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                    // boundary header for the writing form data
                    string formDataTemplate = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";

                    // Form fields are buffered first because their total length is needed for
                    // ContentLength before the request stream is opened.
                    MemoryStream postData = new MemoryStream();
                    foreach (string key in nameValueCollection.Keys)
                    {
                        byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(string.Format(formDataTemplate, key, nameValueCollection[key]));
                        postData.Write(formItemBytes, 0, formItemBytes.Length);
                    }
                    postData.Write(boundarybytes, 0, boundarybytes.Length);

                    // boundary header for the writing file content for file
                    string boundaryTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n Content-Type: application/octet-stream\r\n\r\n";
                    long length = 0;
                    // The file part's name is the MIME type found for the path, and its filename
                    // is the full path of FileToUpload.
                    byte[] boundaryBytes = Encoding.UTF8.GetBytes(String.Format(boundaryTemplate, MimeType(filename), filename));
                    length += boundaryBytes.Length;
                    length += segment.Length;
                    length += boundarybytes.Length;

                    // Must equal exactly the bytes written below: the buffered fields, the file
                    // part header, the segment and the closing separator.
                    wr.ContentLength = postData.Length + length;

                    using (var request_stream = wr.GetRequestStream())
                    {
                        postData.WriteTo(request_stream);
                        request_stream.Write(boundaryBytes, 0, boundaryBytes.Length); 
                        request_stream.Write(segment, 0, segment.Length);
                        request_stream.Write(boundarybytes, 0, boundarybytes.Length);
                    }

                    // GetResponse returns either the WebResponse or the WebException it caught, so
                    // the result is checked by type.
                    GetResponseDel d = new GetResponseDel(GetResponse);
                    var requestData = new ResponseData { del = d };
                    object response = d(wr); // delegate BeginInvoke is not supported on .NET; this worker thread may wait
                    if (response is WebResponse)
                    {
                        using (var webResponse = (WebResponse)response)
                        using (var reader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            requestData.responseString = reader.ReadToEnd();
                        }
                    }
                    else
                    {
                        requestData.responseString = ((WebException)response).Message;
                        // The error response is closed so its connection is released.
                        if (((WebException)response).Response != null)
                            ((WebException)response).Response.Close();
                    }

                    // Runs only after a real response and waits in 50 ms steps until the request
                    // reports that the response has arrived.
                    while (!wr.HaveResponse && response is WebResponse)
                    {
                        System.Threading.Thread.Sleep(50);
                    }

                    // The exact texts "Not Ok" and "MD5 failed" are kept as results, and a reply
                    // containing '|' is parsed line by line. Any other text becomes the result
                    // itself and so counts as a failure.
                    var uploadResult = new UploadResult();
                    if (requestData.responseString == null)
                    {
                        uploadResult.Result = "null";
                    }
                    else
                    {
                        string responseString = requestData.responseString;
                        if (responseString == "Not Ok")
                        {
                            uploadResult.Result = "Not Ok";
                        }
                        else if (responseString == "MD5 failed")
                        {
                            uploadResult.Result = "MD5 failed";
                        }
                        else if (responseString.Contains("|"))
                        {
                            // For example, file:a.bin|len:10000|id:42|fid:7 sets Filename a.bin,
                            // Bytes 10000, Id 42 and FolderId 7. Result becomes Ok only when the
                            // len value parses as an int, so a missing or too large length leaves
                            // Bytes at -1.
                            var lines = responseString.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string line in lines)
                            {
                                var parts = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                if (line.StartsWith("file:"))
                                {
                                    for (int i = parts.Length - 1; i >= 0; i--)
                                    {
                                        if (parts[i].StartsWith("file:"))
                                        {
                                            uploadResult.Filename = parts[i].Replace("file:", "");
                                        }
                                        if (parts[i].StartsWith("len:"))
                                        {
                                            int bytes = 0;
                                            if (int.TryParse(parts[i].Replace("len:", ""), out bytes))
                                            {
                                                uploadResult.Result = "Ok";
                                                uploadResult.Bytes = bytes;
                                            }
                                        }
                                        if (parts[i].StartsWith("id:"))
                                        {
                                            int id = 0;
                                            if (int.TryParse(parts[i].Replace("id:", ""), out id))
                                            {
                                                uploadResult.Id = id;
                                            }
                                        }
                                        if (parts[i].StartsWith("fid:"))
                                        {
                                            int folderId = 0;
                                            if (int.TryParse(parts[i].Replace("fid:", ""), out folderId))
                                            {
                                                uploadResult.FolderId = folderId;
                                            }
                                        }
                                    }
                                }
                                else if (line.StartsWith("folder:"))
                                {
                                    // A line such as folder:Docs|fid:12 adds the pair (12, Docs)
                                    // to NewFolders once the backward scan has seen both a name
                                    // and an id.
                                    string folderName = string.Empty;
                                    int newFolderId = -1;
                                    for (int i = parts.Length - 1; i >= 0; i--)
                                    {
                                        if (parts[i].StartsWith("folder:"))
                                        {
                                            folderName = parts[i].Replace("folder:", "");
                                        }
                                        if (parts[i].StartsWith("fid:"))
                                        {
                                            int parsedId = -1;
                                            if (int.TryParse(parts[i].Replace("fid:", ""), out parsedId))
                                            {
                                                newFolderId = parsedId;
                                            }
                                        }
                                        if (newFolderId > -1 && folderName.Length > 0)
                                        {
                                            uploadResult.NewFolders.Add(new System.Collections.Generic.KeyValuePair<int, string>(newFolderId, folderName));
                                        }
                                    }
                                }
                            }
                            // With no parsed length, the whole reply becomes the result, which the
                            // completion handler treats as a failure and retries.
                            if (uploadResult.Bytes == -1)
                            {
                                uploadResult.Result = responseString;
                            }
                        }
                        else
                        {
                            uploadResult.Result = responseString;
                        }
                    }
                    args.Result = uploadResult;
                }
                catch (IOException ex)
                {
                    // Exceptions become a result holding their message, so they reach the
                    // completion handler as ordinary failures and get retried.
                    args.Result = new UploadResult { Result = ex.Message };
                    Console.WriteLine(ex.Message);
                }
                catch (Exception ex)
                {
                    args.Result = new UploadResult { Result = ex.Message };
                    Console.WriteLine(ex.Message);
                }
            }
            );
            
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate(object s, RunWorkerCompletedEventArgs args)
            {
                // Runs on the thread that started the worker. Ok moves BytesTransferred to the
                // length the server reports; MD5 failed stops with Error and no retry; any other
                // result counts a failure and lets the timer resend after five seconds.
                var result = (UploadResult)args.Result;
                if (result.Result == "Ok")
                {
                    BytesTransferred = result.Bytes;
                }
                else if (result.Result == "MD5 failed")
                {
                    StatusMessage = "Error: file integrity check failed";
                    UploadStatus = TransferStatusMessages.Error;
                    OnPropertyChanged("UploadStatus");
                    OnPropertyChanged("StatusMessage");
                    return;
                }
                else // there was some other return
                {
                    RetryCount++;
                    RetryTimer.IsEnabled = true;
                    return;
                }

                // Finished when the reported length reaches FileToUpload's length. For an empty
                // file 0 is not greater than 0, so the single empty segment completes it.
                if (FileToUpload.Length > BytesTransferred)
                {
                    UploadNextByteSegment();
                }
                else
                {
                    // else the upload is done
                    if (FileToUploadIsZipped)
                    {
                        // Only the temporary compressed copy is deleted here, not the source file.
                        FileToUpload.Delete();
                    }
                    UploadStatus = TransferStatusMessages.Complete;
                    if (UploadCompleteEvent != null)
                        UploadCompleteEvent(this, result);
                }
            }
            );

            // bw Start will result in StartUpload returning.
           bw.RunWorkerAsync();
        }
        
        // this function will block until the web response arrives
        private object GetResponse(HttpWebRequest hr)
        {
            try
            {
                // here data will be sent to the server
                WebResponse  r =  hr.GetResponse();
                   return r;
            }
            catch(WebException w)
            {
                // Returned instead of thrown so the caller can use its message as the reply text.
                return w;
            }
        }
            

        // this Async version is required to harvest the text response from the
        // PostData
        private void EndGetResponse(IAsyncResult res)
        {
            // Completes an asynchronous call of the delegate stored in the state object and writes
            // the response text, or the exception's message, back onto that ResponseData.
            ResponseData g = (ResponseData)res.AsyncState;
            GetResponseDel d = g.del;
            object s = d.EndInvoke(res);
            // Any result whose runtime type name is not HttpWebResponse is cast to WebException.
            if (s.GetType().ToString() == "System.Net.HttpWebResponse")
            {
                var r = (WebResponse)s;
                var responseStream = new StreamReader(r.GetResponseStream());
                string responseString = responseStream.ReadToEnd();
                g.responseString = responseString;
            }
            else // its some kind of web exception, so grab the text
            {
                var w = (WebException)s;
                g.responseString = w.Message;
            }

        }

        /// <summary>
        /// Signature of GetResponse, also the type stored in ResponseData.
        /// </summary>
        private delegate object GetResponseDel(HttpWebRequest hr);

        /// <summary>
        /// Signature of UploadCompleteEvent handlers.
        /// </summary>
        public delegate void UploadCompleteEventHandler(object sender, UploadResult uploadResult);
        

        // this class help pass a function delegate and result together async functions
        // from AsyncGetResponse and EndGetResponse

        private class ResponseData
        {
            public GetResponseDel del { get; set; }
            public string responseString { get; set; }
        }


        /// <summary>
        /// Reads the extension's Content Type value under HKEY_CLASSES_ROOT and falls back to
        /// application/octetstream when the key or the value is missing.
        /// </summary>
        private string MimeType(string filename)
        {
            string mimeType = "application/octetstream";
            string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(extension);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            return mimeType;
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
    /// <summary>
    /// One parsed segment reply, or a locally built result. Result holds Ok, a server text or an
    /// exception message, and -1 or empty fields mean that item was not provided.
    /// </summary>
    public class UploadResult
    {
        public string Result = string.Empty;
        public string Filename = string.Empty;
        public long FolderId = -1;
        /// <summary>
        /// Stays -1 unless a len value was parsed, which is how a reply with '|' but no usable
        /// length is detected.
        /// </summary>
        public long Bytes = -1;
        public DateTime Modified = DateTime.MinValue;
        public long Id = -1;
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int,string>> NewFolders = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
    }
}

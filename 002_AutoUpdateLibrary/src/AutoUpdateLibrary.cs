/*
 * Keeps an application's files in step with a server by comparing two Versions.xml manifests, each
 * holding App elements (name, arch, version) with File children (id, path, version, crc).
 * UpdateVersion and UpdateFile are live views over those XML elements: their properties read and
 * write attributes directly, and SaveChange writes the whole owning document back to disk.
 * AutoUpdate drives the flow: CheckDownloadAvailableAsync loads the local manifest and fetches the
 * server one, checkUpdateVersion builds the list of files to fetch, DownloadUpdateFilesAsync and
 * downloadFileLoopAsync fetch them one at a time with CRC-32 checks, and ReplaceUpdateFiles backs
 * up and overwrites the old files. Progress is reported through public flags and EventHandler
 * fields whose sender carries the payload (a version, a file list or a message string) and whose
 * event args are null; with IsAutoRun set, each finished step starts the next from inside
 * WebClient completion callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace AutoUpdateLibrary
{
    /// <summary>
    /// 檔案
    /// </summary>
    public class UpdateFile
    {
        /// <summary>
        /// Every File element found under the same App, shared by all UpdateFile objects built in
        /// one GetUpdateFiles call.
        /// </summary>
        private XmlNodeList fileNodes = null;
        /// <summary>
        /// The wrapped File element; each property reads or writes its attributes, so changes land
        /// directly in the loaded XmlDocument. Objects made with the public constructor have none
        /// until GetUpdateFiles attaches one.
        /// </summary>
        private XmlNode fileNode = null;

        /// <summary>
        /// 欄位 id
        /// </summary>
        public string Id
        {
            get { return fileNode.Attributes["id"].Value; }
            set { fileNode.Attributes["id"].Value = value; }
        }

        /// <summary>
        /// 欄位 LocalPath
        /// </summary>
        public string LocalPath
        {
            get { return fileNode.Attributes["path"].Value; }
            set { fileNode.Attributes["path"].Value = value; }
        }

        /// <summary>
        /// 欄位 Version
        /// </summary>
        public Version Version
        {
            // Parsed anew on every read, so a missing or malformed version attribute throws here
            // rather than at load time.
            get { return new Version(fileNode.Attributes["version"].Value); }
            set { fileNode.Attributes["version"].Value = value.ToString(); }
        }

        /// <summary>
        /// 欄位 CRC
        /// </summary>
        public string CRC
        {
            get { return fileNode.Attributes["crc"].Value; }
            set { fileNode.Attributes["crc"].Value = value; }
        }

        /// <summary>
        /// 欄位 DownloadId
        /// </summary>
        public string DownloadId
        {
            // Name under which the file is requested from the server and stored in the Update
            // folder: id, underscore, then the version digits with the dots removed, e.g. id core
            // at 1.2.10 gives core_1210.
            get { return Id + "_" + Version.ToString().Replace(".", ""); }
        }

        /// <summary>
        /// 是否已下載
        /// </summary>
        public bool DownloadCompleted = false;

        public UpdateFile()
        {
        }

        /// <summary>
        /// Saves the whole document this element belongs to, not only this entry; returns true when
        /// no element is attached (nothing is saved) and false only when saving throws.
        /// </summary>
        public bool SaveChange(string xmlpath)
        {
            try
            {
                if (fileNode != null)
                {
                    fileNode.OwnerDocument.Save(xmlpath);
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 更新檔列表
        /// </summary>
        /// <param name="appElement"></param>
        /// <returns></returns>
        public static List<UpdateFile> GetUpdateFiles(XmlElement appElement)
        {
            try
            {
                List<UpdateFile> fileList = new List<UpdateFile>();
                // Matches File elements at any depth under the App, in document order.
                XmlNodeList fileNodes = appElement.GetElementsByTagName("File");
                if (fileNodes.Count > 0)
                {
                    foreach (var fileNode in fileNodes)
                    {
                        UpdateFile file = new UpdateFile();
                        file.fileNodes = fileNodes;
                        file.fileNode = fileNode as XmlNode;
                        fileList.Add(file);
                    }
                }

                return fileList;
            }
            catch(Exception)
            {
                // Failure yields null rather than an empty list; GetUpdateVersions assigns the
                // result to FileList as it is.
                return null;
            }
        }
    }

    /// <summary>
    /// App
    /// </summary>
    public class UpdateVersion
    {
        /// <summary>
        /// One document shared by every UpdateVersion made from the same file, so SaveChange on any
        /// of them writes all App entries.
        /// </summary>
        private XmlDocument doc = null;
        private XmlNodeList appNodes = null;
        private XmlElement appElement = null;

        /// <summary>
        /// 欄位 Name
        /// </summary>
        public string Name
        {
            get { return appElement.Attributes["name"].Value; }
            set { appElement.Attributes["name"].Value = value; }
        }

        /// <summary>
        /// 欄位 Arch
        /// </summary>
        public string Arch
        {
            get { return appElement.Attributes["arch"].Value; }
            set { appElement.Attributes["arch"].Value = value; }
        }

        /// <summary>
        /// 欄位 Version
        /// </summary>
        public Version Version
        {
            get { return new Version(appElement.Attributes["version"].Value); }
            set { appElement.Attributes["version"].Value = value.ToString(); }
        }

        /// <summary>
        /// 更新檔案列表
        /// </summary>
        public List<UpdateFile> FileList = new List<UpdateFile>();

        public UpdateVersion()
        {
        }

        /// <summary>
        /// Adds a File element carrying the four attributes copied from file, and records file in
        /// FileList; the list gets the passed object itself, which keeps wrapping its own element.
        /// Returns true without changes when no App element is attached, and false if building the
        /// element throws. Nothing reaches disk until SaveChange.
        /// </summary>
        public bool AppendUpdateFile(UpdateFile file)
        {
            try
            {
                if (appElement != null)
                {
                    XmlElement appendElement = doc.CreateElement("File");
                    XmlAttribute fileid = doc.CreateAttribute("id");
                    XmlAttribute path = doc.CreateAttribute("path");
                    XmlAttribute version = doc.CreateAttribute("version");
                    XmlAttribute crc = doc.CreateAttribute("crc");
                    fileid.Value = file.Id;
                    path.Value = file.LocalPath;
                    version.Value = file.Version.ToString();
                    crc.Value = file.CRC;
                    appendElement.Attributes.Append(fileid);
                    appendElement.Attributes.Append(path);
                    appendElement.Attributes.Append(version);
                    appendElement.Attributes.Append(crc);
                    appElement.AppendChild(appendElement);
                    FileList.Add(file);
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the shared document, including edits made through any UpdateFile of the same
        /// file, to xmlpath; also true when no document is attached.
        /// </summary>
        public bool SaveChange(string xmlpath)
        {
            try
            {
                if (doc != null)
                {
                    doc.Save(xmlpath);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads file and wraps each App element in document order together with its File children,
        /// all sharing one XmlDocument. Returns an empty list when there is no App element and null
        /// when loading or parsing fails.
        /// </summary>
        public static List<UpdateVersion> GetUpdateVersions(string file)
        {
            try
            {
                List<UpdateVersion> appList = new List<UpdateVersion>();
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlNodeList appNodes = doc.GetElementsByTagName("App");
                if (appNodes.Count > 0)
                {
                    foreach (var appNode in appNodes)
                    {
                        UpdateVersion app = new UpdateVersion();
                        app.doc = doc;
                        app.appNodes = appNodes;
                        app.appElement = appNode as XmlElement;
                        app.FileList = UpdateFile.GetUpdateFiles(app.appElement);
                        appList.Add(app);
                    }
                }

                return appList;
            }
            catch(Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Holds the state of one update run (manifests, pending download list, step flags), so check,
    /// download and replace must be called in that order on the same instance.
    /// </summary>
    public class AutoUpdate
    {
        #region ServerSetting

        /// <summary>
        /// 更版站台 (the environment variable GAMINGCENTER_UPDATE_SERVER overrides it)
        /// </summary>
        private string serverLocation = Environment.GetEnvironmentVariable("GAMINGCENTER_UPDATE_SERVER") ?? "http://updates.example/app/GamingCenter";

        /// <summary>
        /// 測試用Local伺服端路徑
        /// </summary>
        private string localLocation = @"d:\gamingcenter_localupdatefiles";

        /// <summary>
        /// Joined to serverLocation with a further backslash when fetching the server manifest.
        /// </summary>
        private string serverVersionPath = @"\Versions.xml";

        #endregion // ServerSetting

        #region LocalSetting
        /// <summary>
        /// 應用程式目錄 
        /// 
        /// </summary>
        public string CurrentDirectory;

        /// <summary>
        /// 下載目錄
        /// </summary>
        public string UpdateDirectory;
        #endregion

        #region OutProperty
        /// <summary>
        /// 自動執行下載與更新動作
        /// </summary>
        public bool IsAutoRun = false;
        /// <summary>
        /// 檢查主要應用程式下載檔案的狀態；是否有新版 是否無新版
        /// </summary>
        public bool IsAppDownloadAvailable = false;

        /// <summary>
        /// 檢查並下載所需要的檔案的狀態
        /// </summary>
        public bool IsFilesDownloadAvailable = false;

        /// <summary>
        /// 檔案更新前的狀態
        /// </summary>
        public bool IsFilesUpdateAvailable = false;
        #endregion

        #region EventHandlers
        /// <summary>
        /// 偵測到有新版本
        /// </summary>
        public EventHandler OnAppDownloadAvailable;

        /// <summary>
        /// 檢查版本有異動需要下載更新檔
        /// </summary>
        public EventHandler OnFilesDownloadAvailable;

        /// <summary>
        /// 檢查版並下載更新檔中失敗；含有CRC校驗
        /// </summary>
        public EventHandler OnFilesDownloadFailed;

        /// <summary>
        /// 下載完成後可以替換檔案覆蓋
        /// </summary>
        public EventHandler OnFilesUpdateAvailable;

        /// <summary>
        /// 正在替換檔案被檔案使用中暫停
        /// </summary>
        public EventHandler OnFilesUpdateInterrupted;

        /// <summary>
        /// 替換檔案失敗
        /// </summary>
        public EventHandler OnFilesUpdateFailed;

        /// <summary>
        /// 替換檔案完成
        /// </summary>
        public EventHandler OnFilesUpdateCompleted;
        #endregion

        #region Objects
        /// <summary>
        /// Every App entry of the downloaded server manifest, set by checkUpdateVersion.
        /// </summary>
        private List<UpdateVersion> updateVersionList = null;
        /// <summary>
        /// The last server App with the local name and arch that checkUpdateVersion examined;
        /// sender of OnAppDownloadAvailable.
        /// </summary>
        private UpdateVersion updateVersion = null;
        /// <summary>
        /// First App of the local Versions.xml; ReplaceUpdateFiles edits its File entries and saves
        /// it back.
        /// </summary>
        private UpdateVersion localVersion = null;
        /// <summary>
        /// Files to fetch, built by checkUpdateVersion and marked DownloadCompleted as they pass
        /// the CRC check; the download and replace steps read it only after their flag is set.
        /// </summary>
        private List<UpdateFile> downloadList = null;
        #endregion

        /// <summary>
        /// Lookup table for byte-wise CRC-32, built on first use.
        /// </summary>
        uint[] crcTable;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rootFolder">AutoUpdate else folder follows executing file</param>
        public AutoUpdate(string rootFolder = null)
        {
            // When the local test folder exists it replaces the server address, so the manifest
            // and files are read through a file URI.
            if (System.IO.Directory.Exists(localLocation))
            {
                serverLocation = "file:\\\\" + localLocation;
            }

            if (!string.IsNullOrWhiteSpace(rootFolder) && System.IO.Directory.Exists(rootFolder))
            {
                CurrentDirectory = rootFolder;
            }
            else
            {
                // Without a usable rootFolder, the assembly's CodeBase URI is reduced to its
                // directory and the leading file:\ text is removed to leave a plain path.
                CurrentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Replace("file:\\", "");
            }
        }

        /// <summary>
        /// Returns before the check finishes: the server manifest downloads in the background and
        /// the comparison runs in the completion callback. Nothing happens when the local manifest
        /// cannot be read.
        /// </summary>
        public void CheckDownloadAvailableAsync()
        {
            if (!checkLocalVersion())
            {
                return;
            }

            UpdateDirectory = CurrentDirectory + @"\Update";

            if (!System.IO.Directory.Exists(UpdateDirectory))
            {
                System.IO.Directory.CreateDirectory(UpdateDirectory);
            }

            WebClient client = new WebClient();
            // A failed download removes the partly written manifest so a later step cannot parse
            // it; no event is raised here.
            client.DownloadFileCompleted += (sender, e) => {
                if (e.Error != null)
                {
                    if (System.IO.File.Exists(UpdateDirectory + @"\Versions.xml"))
                    {
                        System.IO.File.Delete(UpdateDirectory + @"\Versions.xml");
                    }
                    return;
                }

                // checkUpdateVersion returns true only when versions are equal and files differ,
                // so auto-run moves on to downloads only then; a newer app version is just
                // announced.
                bool VersionAvailable = checkUpdateVersion();
                if (VersionAvailable && IsAutoRun)
                {
                    this.DownloadUpdateFilesAsync();
                }
            };

            client.DownloadFileAsync(new Uri( serverLocation + @"\" + serverVersionPath ), UpdateDirectory + @"\Versions.xml");
        }

        /// <summary>
        /// False when CurrentDirectory\Versions.xml is missing, unreadable or has no App, which
        /// stops the whole check.
        /// </summary>
        private bool checkLocalVersion()
        {
            List<UpdateVersion> appList = UpdateVersion.GetUpdateVersions(CurrentDirectory+@"\Versions.xml");
            if (appList == null || appList.Count==0)
            {
                return false;
            }

            localVersion = appList.First();

            return true;
        }

        private bool checkUpdateVersion()
        {
            updateVersionList = UpdateVersion.GetUpdateVersions(UpdateDirectory + @"\Versions.xml");
            if (updateVersionList == null || updateVersionList.Count==0)
            {
                return false;
            }

            // Name and arch use ordinal, case-sensitive equality.
            IEnumerable<UpdateVersion> versionList = updateVersionList.Where(u => u.Name.Equals(localVersion.Name) && u.Arch.Equals(localVersion.Arch));

            foreach(UpdateVersion v in versionList)
            {
                updateVersion = v;
                // System.Version compares components in order, so 1.10 is greater than 1.9.
                if(updateVersion.Version > localVersion.Version)
                {
                    //Update Available
                    IsAppDownloadAvailable = true;
                    if (OnAppDownloadAvailable != null)
                    {
                        OnAppDownloadAvailable.Invoke(updateVersion, null);
                    }
                }
                else if(updateVersion.Version == localVersion.Version)
                {
                    downloadList = new List<UpdateFile>();

                    foreach(UpdateFile file in updateVersion.FileList)
                    {
                        IEnumerable<UpdateFile> localFile = localVersion.FileList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                        // Ids match case-insensitively and only the first local match counts; a
                        // file is fetched when that id is absent locally or has a lower version.
                        if(localFile.Count() == 0 || localFile.First().Version < file.Version)
                        {
                            //add to download list
                            downloadList.Add(file);
                            continue;
                        }
                    }

                    if (downloadList.Count > 0)
                    {
                        IsFilesDownloadAvailable = true;
                        if (OnFilesDownloadAvailable != null)
                        {
                            OnFilesDownloadAvailable.Invoke(downloadList, null);
                        }

                        return true;
                    }
                }
            }
       

            return false;
        }

        /// <summary>
        /// Files already in the Update folder whose CRC matches are marked done, so an interrupted
        /// run resumes without fetching them again. The rest go to downloadFileLoopAsync; when none
        /// remain, readiness is reported at once and, with IsAutoRun, the files are replaced.
        /// </summary>
        public void DownloadUpdateFilesAsync()
        {
            if (!IsFilesDownloadAvailable)
            {
                return;
            }
            if (downloadList.Count == 0)
                return;

            string current;
            foreach (var file in downloadList)
            {
                if (this.ComputeChecksum(UpdateDirectory + @"\" + file.DownloadId, file.CRC, out current))
                {
                    file.DownloadCompleted = true;
                    continue;
                }
            }

            {
                IEnumerable<UpdateFile> files = downloadList.Where(f => f.DownloadCompleted == false);
                if (files.Count() > 0)
                {
                    // Only the first pending file starts here; each completion callback starts the
                    // next, so downloads run one at a time and this call returns before any
                    // finishes.
                    downloadFileLoopAsync(files.First());
                    return;
                }

                IsFilesUpdateAvailable = true;
                if (OnFilesUpdateAvailable != null)
                {
                    OnFilesUpdateAvailable.Invoke(downloadList, null);
                }

                if(IsAutoRun)
                {
                    ReplaceUpdateFiles();
                }
            }
        }

        /// <summary>
        /// Any error, cancellation or CRC mismatch raises OnFilesDownloadFailed with a message
        /// string as sender and ends the chain; the file stays pending, so a later
        /// DownloadUpdateFilesAsync fetches it again.
        /// </summary>
        private void downloadFileLoopAsync(UpdateFile file)
        {
            // DownloadId comes from the manifest, so the target must resolve inside
            // UpdateDirectory before anything is written.
            if (!isInsideFolder(UpdateDirectory, UpdateDirectory + @"\" + file.DownloadId))
            {
                if (OnFilesDownloadFailed != null)
                {
                    OnFilesDownloadFailed.Invoke(file.DownloadId + " is outside the update folder", null);
                }
                return;
            }

            WebClient client = new WebClient();
            client.DownloadFileCompleted += (sender, e) => 
            {
                try
                {
                    if (e.Error != null)
                    {
                        // Errors and cancellation are rethrown so the single catch below reports
                        // them.
                        throw e.Error;
                       
                    }
                    else if (e.Cancelled)
                    {
                        throw new System.Threading.Tasks.TaskCanceledException();
                    }

                    IEnumerable<UpdateFile> files = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                    if(files.Count() == 0)
                    {
                        throw new ArgumentNullException();
                    }

                    string current = "";

                    if (this.ComputeChecksum(UpdateDirectory + @"\" + files.First().DownloadId, files.First().CRC, out current))
                    {
                        files.First().DownloadCompleted = true;
                    }
                    else
                    {
                        // The message shows the computed value (uppercase hex, no leading zeros)
                        // beside the manifest value as written.
                        throw new Exception(files.First().DownloadId + "CRC check failed:cur=" + current + ",pre=" + files.First().CRC);
                    }

                    {
                        files = downloadList.Where(f => f.DownloadCompleted == false);
                        if (files.Count() > 0)
                        {
                            // This only starts another asynchronous download, so the call stack
                            // does not grow with the number of files.
                            downloadFileLoopAsync(files.First());
                        }
                        else
                        {
                            IsFilesUpdateAvailable = true;
                            if (OnFilesUpdateAvailable != null)
                            {
                                OnFilesUpdateAvailable.Invoke(downloadList, null);
                            }

                            if (IsAutoRun)
                            { 
                                ReplaceUpdateFiles();
                            }
                        }
                    }

                   
                }
                catch (System.Exception ex)
                {
                    if (OnFilesDownloadFailed != null)
                    {
                        OnFilesDownloadFailed.Invoke(ex.Message + "\r\n" + ex.StackTrace , null);
                    }
                }
            };
            string fileid = file.DownloadId;
            // Only the requested server name changes (case-sensitive match); the local file keeps
            // the original DownloadId, which the CRC check and replacement use.
            if (fileid.Contains("supports"))
            {
                fileid = fileid.Replace("supports", "Supports");
            }
            client.DownloadFileAsync(new Uri(serverLocation + @"\" + fileid ), UpdateDirectory + @"\" + file.DownloadId);
        }

        /// <summary>
        /// Runs after every download has been checked. The local Versions.xml is saved after each
        /// replaced file, so it always matches what has been overwritten. Failure while copying or
        /// deleting a file raises OnFilesUpdateInterrupted with its DownloadId and stops; a path
        /// outside its folder or any other error raises OnFilesUpdateFailed.
        /// </summary>
        public void ReplaceUpdateFiles()
        {
            if (!IsFilesUpdateAvailable)
            {
                return;
            }
            if (downloadList.Count == 0)
                return;

            try
            {
                string backFolder = CurrentDirectory + @"\Backup";

                // Waits in 50 ms steps until the old folder is gone, so each run starts an empty
                // backup; the previous backup is discarded.
                while (System.IO.Directory.Exists(backFolder))
                {
                    System.IO.Directory.Delete(backFolder, true);
                    Thread.Sleep(50);
                }
                System.IO.Directory.CreateDirectory(backFolder);

                System.IO.File.Copy(CurrentDirectory + @"\Versions.xml", backFolder + @"\Versions.xml", true);

                //將舊的檔案覆蓋過去，如果沒有舊的資料就建立新的檔案，並且且展新的Xml Node記錄
                foreach (UpdateFile file in downloadList)
                {
                    // Files that failed the CRC check, or whose download is gone, are skipped
                    // silently.
                    if(file.DownloadCompleted && System.IO.File.Exists(UpdateDirectory + @"\" + file.DownloadId))
                    {
                        IEnumerable<UpdateFile> currfiles = localVersion.FileList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                        string currentFile = (currfiles.Count() > 0) ? currfiles.First().DownloadId : file.DownloadId;

                        // All three paths come from manifests; if any leaves its folder, the outer
                        // catch ends the run before this file is touched, while files already
                        // replaced stay replaced.
                        if (!isInsideFolder(CurrentDirectory, CurrentDirectory + @"\" + file.LocalPath)
                            || !isInsideFolder(UpdateDirectory, UpdateDirectory + @"\" + file.DownloadId)
                            || !isInsideFolder(backFolder, backFolder + @"\" + currentFile))
                        {
                            throw new InvalidOperationException(file.LocalPath + " is outside the application folder");
                        }

                        if (System.IO.File.Exists(CurrentDirectory + @"\" + file.LocalPath))
                        {
                            System.IO.File.Copy(CurrentDirectory + @"\" + file.LocalPath, backFolder + @"\" + currentFile, true);
                        }

                        // LocalPath may name a subfolder, which is created when missing.
                        string LocalPath = System.IO.Directory.GetParent(CurrentDirectory + @"\" + file.LocalPath).FullName;

                        if (!System.IO.Directory.Exists(LocalPath))
                        {
                            System.IO.Directory.CreateDirectory(LocalPath);
                        }

                        try
                        {
                            System.IO.File.Copy(UpdateDirectory + @"\" + file.DownloadId, CurrentDirectory + @"\" + file.LocalPath, true);

                            {
                                IEnumerable<UpdateFile> localNode = localVersion.FileList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));

                                if (localNode.Count() > 0)
                                {
                                    // These setters write into the local manifest's XML, so the
                                    // save below records them.
                                    localNode.First().LocalPath = file.LocalPath;
                                    localNode.First().Version = file.Version;
                                    localNode.First().CRC = file.CRC;
                                }
                                else
                                {
                                    localVersion.AppendUpdateFile(file);
                                }

                                // Once removed, a repeated call on this instance skips the file,
                                // as the existence check above fails.
                                System.IO.File.Delete(UpdateDirectory + @"\" + file.DownloadId);
                                localVersion.SaveChange(CurrentDirectory + @"\Versions.xml");
                            }                            
                        }
                        catch(Exception)
                        {
                            if (OnFilesUpdateInterrupted != null)
                            {
                                OnFilesUpdateInterrupted.Invoke(file.DownloadId, null);
                            }

                            // Leaves the server manifest copy in place and raises no completed
                            // event.
                            return;
                        }
                        
                    }
                }

                //更新清單
                if (System.IO.File.Exists(UpdateDirectory + @"\Versions.xml"))
                {
                    // Removed only after the loop has gone through every file.
                    System.IO.File.Delete(UpdateDirectory + @"\Versions.xml");
                }

                if (OnFilesUpdateCompleted != null)
                {
                    OnFilesUpdateCompleted.Invoke(localVersion, null);
                }
            }
            catch (System.Exception ex)
            {
                if (OnFilesUpdateFailed != null)
                {
                    OnFilesUpdateFailed.Invoke(ex.Message + "\r\n" + ex.StackTrace, null);
                }
            }
        }

        /// <summary>
        /// True only when path resolves strictly below baseFolder, compared case-insensitively
        /// after GetFullPath collapses . and .. segments. The added separator blocks prefix
        /// matches: with base C:\App, C:\App\bin\x.dll passes but C:\AppData\x.dll and
        /// C:\App\..\x.dll fail.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string path)
        {
            string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Table for the reflected CRC-32 with polynomial 0xEDB88320, as used by zip: each entry is
        /// its index shifted right eight times, XORing in the polynomial whenever the bit shifted
        /// out is 1.
        /// </summary>
        private void createCrcTable()
        {
            uint polynomial = 0xedb88320;
            crcTable = new uint[256];
            uint temp = 0;

            for (uint i = 0; i < crcTable.Length; ++i)
            {
                temp = i;
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (uint)((temp >> 1) ^ polynomial);
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                crcTable[i] = temp;
            }
        }

        /// <summary>
        /// Returns false for a missing file, read error, unparsable predicate or mismatch; current
        /// holds the computed value for messages and stays empty when the check is skipped or fails
        /// before computing.
        /// </summary>
        public bool ComputeChecksum(string file, string predicate , out string current)
        {
            current = "";
            if (!System.IO.File.Exists(file))
            {
                return false;
            }

            // A crc of 0xffffffff, in any letter case, marks a file whose content is not checked,
            // so any existing file passes.
            if(predicate.ToLowerInvariant().Equals("0xffffffff"))
            {
                //這類的檔案不做CRC檢查
                return true;
            }

            try
            {
                byte[] bytes = System.IO.File.ReadAllBytes(file);

                uint value = ComputeChecksum(bytes);
               
                // E.g. 0x0000ABCD is formatted as ABCD.
                current = value.ToString("X");
                // Comparing numbers rather than strings accepts the manifest value with or without
                // 0x and in either case.
                if (value == System.Convert.ToUInt32(predicate, 16))
                    return true;

                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts at 0xFFFFFFFF, folds in each byte through the table and inverts the result; the
        /// ASCII bytes of 123456789 give CBF43926, and an empty array gives 0.
        /// </summary>
        public uint ComputeChecksum(byte[] bytes)
        {
            if(this.crcTable == null)
            {
                createCrcTable();
            }

            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The low byte of the running value XOR the input byte picks the table entry,
                // which is mixed into the upper 24 bits shifted down.
                byte index = (byte)(((crc) & 0xff) ^ bytes[i]);
                crc = (uint)((crc >> 8) ^ crcTable[index]);
            }
            return ~crc;
        }
    }
}

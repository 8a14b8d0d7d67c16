/*
 * Zips and prunes log files in a background job that runs once per day. Start reads an optional
 * config section, builds the single Instance and starts a timer that fires at once; each timer
 * callback runs Execute and then re-arms itself for the RunAt time of day. Execute runs only on
 * the listed weekdays and holds a machine-wide named mutex derived from the logging folder. For
 * each file group it takes files last written on or before a cutoff, zips them in seven-day
 * windows going backward, deletes the originals, and then deletes the oldest archives while the
 * group's total exceeds its size threshold. Terminate waits on an event that is unsignaled while
 * an archive is being saved, then disposes the timer under the shared lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Ionic.Utils.Zip;
using Ionic.Zip;
using Tortador.Logging.Configuration;
using Timer = System.Threading.Timer;

namespace Tortador.Logging
{
    #region Log Files Manager

    public class LogFilesManager
    {
        /// <summary>
        /// Class name passed as the first argument to every Logger and LoggerError call.
        /// </summary>
        private static readonly string classname = typeof(LogFilesManager).Name;
        /// <summary>
        /// Shared lock for Start's double-checked setup and for the timer re-arm in ExecuteAsync
        /// versus the dispose in Terminate.
        /// </summary>
        private static readonly Object _lockObject = new Object();
        /// <summary>
        /// Archive name pattern: prefix, year, week padded to two digits, and a sequence number
        /// padded to three. For example, prefix "web", week 5 and sequence 2 give
        /// "web-Logs-&lt;year&gt;-w05-002.zip".
        /// </summary>
        private const string ZipFileName = "{0}-Logs-{1}-w{2:00}-{3:000}.zip";

        /// <summary>
        /// Days of the week on which Execute does any work; if this is null or empty, Execute
        /// returns at once.
        /// </summary>
        public DayOfWeek[] RunOn { get; set; }
        /// <summary>
        /// Only the hour, minute and second are read, to compute the next timer delay.
        /// </summary>
        public DateTime RunAt { get; set; }
        public string LoggingFolder { get; private set; }
        private string ZipFilesFolder { get; set; }
        /// <summary>
        /// Kept in descending prefix order by the constructor.
        /// </summary>
        private FileGroup[] FileGroups { get; set; }
        /// <summary>
        /// Static, so Start does its work at most once per process. Terminate does not reset it, so
        /// a later Start returns immediately.
        /// </summary>
        private static bool _started;

        /// <summary>
        /// Starts signaled. ZipAndDeleteFiles resets it while an archive is saved and its sources
        /// are deleted, then sets it again; Terminate waits on it.
        /// </summary>
        private readonly ManualResetEvent mre = new ManualResetEvent(true);

        #region Construction

        private LogFilesManager(DayOfWeek[] runOn, DateTime runAt, string loggingFolder, string zipFilesFolder, FileGroup[] fileGroups)
        {
            this.RunOn = runOn;
            this.RunAt = runAt;
            this.LoggingFolder = loggingFolder;
            this.ZipFilesFolder = zipFilesFolder;

            // Throws for a null or empty array or a "zip" extension. The exception leaves Instance
            // null and is logged by Start's outer catch.
            ValidateFileGroups(fileGroups);

            //order in desc order so we check longer prefixes first
            Array.Sort(fileGroups, (f, s) => string.Compare(s.Prefix, f.Prefix, StringComparison.InvariantCultureIgnoreCase));

            // Array.Sort works in place, so the caller's array is reordered as well as stored
            // here.
            this.FileGroups = fileGroups;
        }

        /// <summary>
        /// Creates the instance only when none exists. There is no lock here; Start calls this
        /// while holding _lockObject.
        /// </summary>
        private static void Initialize(DayOfWeek[] runOn, DateTime runAt, string loggingFolder, string zipFilesFolder, FileGroup[] fileGroups)
        {
            if (Instance == null)
            {
                Instance = new LogFilesManager(runOn, runAt, loggingFolder, zipFilesFolder, fileGroups);
            }
        }

        /// <summary>
        /// The null check covers a failed or skipped construction; DelayedExecute itself ignores
        /// repeated calls once a timer exists.
        /// </summary>
        private static void InitializeAndDelayExecute(DayOfWeek[] runOn, DateTime runAt, string loggingFolder, string zipFilesFolder, FileGroup[] fileGroups)
        {
            Initialize(runOn, runAt, loggingFolder, zipFilesFolder, fileGroups);
            if (Instance != null)
                Instance.DelayedExecute();
        }
        #endregion

        #region Singleton

        /// <summary>
        /// Set by Initialize and cleared by Terminate.
        /// </summary>
        public static LogFilesManager Instance { get; private set; }        

        #endregion

        #region Public Interface
        /// <summary>
        /// Optional logging hooks that the host assigns; every call site checks for null first, so
        /// leaving them unset only silences logging.
        /// </summary>
        public delegate void LogAction(string classname, string methodname, string format, params object[] args);
        public delegate void LogActionError(string classname, string methodname, string message, Exception ex);

        public static LogAction Logger;
        public static LogActionError LoggerError;

        /// <summary>
        /// Called by the host application to configure the settings for zipping/deleting log files and
        /// initiate the background thread. Settings are currently read from the app/web.config.
        /// </summary>
        public static void Start(string loggingPath, string zipPath, params FileGroup[] fileGroups)
        {
            // Unlocked fast path; the check is repeated inside the lock so that two concurrent
            // first callers cannot both initialize.
            if (_started) return;

            lock (_lockObject)
            {
                try
                {                                        
                    if (_started) return;

                    // Defaults used when no config section exists: enabled, every day of the week,
                    // and 1 AM.
                    bool isRunning = true;
                    DayOfWeek[] weekDays = new []{DayOfWeek.Sunday,
                                     DayOfWeek.Monday,
                                     DayOfWeek.Tuesday,
                                     DayOfWeek.Wednesday,
                                     DayOfWeek.Thursday,
                                     DayOfWeek.Friday,
                                     DayOfWeek.Saturday};
                    int runAt = 1;

                    try
                    {
                        // A missing section yields null, which keeps the defaults. A present
                        // section supplies the hour and weekdays, and it disables the job unless
                        // RunOn has entries.
                        var configSection = ConfigurationManager.GetSection("tortador.logging.filesManager") as LogFilesManagerConfigSection;
                        if (configSection != null)
                        {
                            runAt = configSection.RunAt;
                            weekDays = configSection.GetWeekDays();
                            
                            // With no RunOn entries the job stays off, even though weekDays was
                            // already taken from GetWeekDays.
                            if (configSection.RunOn != null && configSection.RunOn.Count > 0)
                            {
                                isRunning = configSection.IsEnabled;
                            }
                            else
                            {
                                isRunning = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any values assigned before the exception remain, and startup continues
                        // with them.
                        if (LoggerError != null)
                            LoggerError(classname, MethodBase.GetCurrentMethod().Name, "Error loading configuration settings. Default: Daily at 1:00 AM. " + ex.Message, ex);
                    }

                    if (isRunning)
                    {
                        // Midnight today plus runAt hours; runAt 1 gives 01:00:00. Later code uses
                        // only the time of day from this value.
                        InitializeAndDelayExecute(weekDays, DateTime.Now.Date.AddHours(runAt), loggingPath, zipPath, fileGroups);
                    }
                }
                catch (Exception ex)
                {
                    // Construction errors, such as missing file groups, are logged and not
                    // rethrown; the finally block still marks the manager as started.
                    if (LoggerError != null)
                        LoggerError(classname, MethodBase.GetCurrentMethod().Name, "Start failed. " + ex.Message, ex);
                }
                finally
                {
                    _started = true; //ensure we don't try it twice
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Called from the timer callback. Exceptions are logged here and rethrown, so ExecuteAsync
        /// logs them again and still re-arms the timer.
        /// </summary>
        private void Execute()
        {
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (RunOn == null || RunOn.Length == 0) return;

            var execOn = new List<DayOfWeek>(RunOn);

            // Uses the current culture's calendar to find today's weekday and compares it with
            // RunOn.
            var todayWeek = Thread.CurrentThread.CurrentCulture.Calendar.GetDayOfWeek(DateTime.Now);

            if (!execOn.Exists(d => d == todayWeek))
            {
                return;
            }

            // Every process or AppDomain working on the same logging folder computes the same
            // mutex name, so their runs take turns.
            var mutex = GetFolderLock();

            mutex.WaitOne();//only allow one instance across all AppDomains

            try
            {
                if(Logger != null)
                    Logger(classname, methodName, "Execution started: [log folder = {0}] [zip folder = {1}] [run at = {2}]", LoggingFolder, ZipFilesFolder, RunAt);

                var dInfo = new DirectoryInfo(LoggingFolder);
                // Returning inside try still runs the finally block, which releases the mutex and
                // logs completion.
                if (!dInfo.Exists) return; //nothing to do

                // A single cutoff is shared by all groups in this run; files written after it are
                // left alone.
                var lastModifiedDate = CalcLastModifiedDate(DateTime.Now);

                // Groups arrive longest prefix first. A shorter prefix's pattern also matches
                // longer-prefixed names, so those files are zipped and deleted by their own group
                // before the shorter group scans the folder.
                foreach (FileGroup fileGroup in this.FileGroups)
                {
                    ExecuteFileGroup(fileGroup, LoggingFolder, lastModifiedDate);
                }
            }
            catch (Exception ex)
            {
                if (LoggerError != null)
                    LoggerError(classname, methodName, string.Format("[{0}] {1}", LoggingFolder, ex.Message), ex);
                // Rethrown after logging; the finally block still releases and closes the mutex.
                throw;
            }
            finally
            {
                // Releases ownership taken by WaitOne, then closes this handle; GetFolderLock
                // opens a new handle on each run.
                mutex.ReleaseMutex();
                mutex.Close();
                if(Logger != null)
                    Logger(classname, methodName, "Execution completed: [log folder = {0}] ", LoggingFolder);
            }
        }

        private void ExecuteFileGroup(FileGroup fileGroup, string filesPath, DateTime notModifiedSince)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;

            // The MaxValue sentinels are shown as "Unlimited" in the log line only; the
            // comparisons use the raw values.
            var zipSizeThres = fileGroup.ZipSizeThreshold == Double.MaxValue ? "Unlimited" : fileGroup.ZipSizeThreshold.ToString();
            var minWeekHist = fileGroup.MinimumWeekHistory == Int32.MaxValue ? "Unlimited" : fileGroup.MinimumWeekHistory.ToString();

            if (Logger != null)
                Logger(classname, methodName, "Processing Group: [prefix = {0}] [extension = {1}] [zipSizeThreshold = {2}] [minWeekHistory = {3}]",
                    fileGroup.Prefix, fileGroup.Extension, zipSizeThres, minWeekHist);

            var dInfo = new DirectoryInfo(filesPath);
            if (!dInfo.Exists) return; //nothing to do

            List<FileInfo> files;

            // Prefix "web" with extension "log" gives the pattern "web*.log", and an empty
            // extension gives "web*". Names ending in .zip are dropped next, because a pattern
            // without an extension can match archives in the same folder.
            if (string.IsNullOrEmpty(fileGroup.Extension))
                files = new List<FileInfo>(dInfo.GetFiles(string.Format("{0}*", fileGroup.Prefix)));
            else
                files = new List<FileInfo>(dInfo.GetFiles(string.Format("{0}*.{1}", fileGroup.Prefix, fileGroup.Extension)));

            //remove zip files
            files.RemoveAll(f => f.Name.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase));

            if (Logger != null)
                Logger(classname, methodName, "   Total files found: {0}", files.Count);

            //leave files that were modified after the observation date
            files = files.FindAll(f =>
                f.LastWriteTime.Date.CompareTo(notModifiedSince) <= 0);

            // At this point only files whose last-write date is on or before the cutoff remain.
            if (Logger != null)
                Logger(classname, methodName, "   Files not modified since {0}: {1}", notModifiedSince, files.Count);

            if (files.Count == 0) return;

            // The current UI culture's calendar supplies the day-of-year and year that go into
            // archive names.
            var usCal = System.Threading.Thread.CurrentThread.CurrentUICulture.Calendar;

            var zipFolder = new DirectoryInfo(ZipFilesFolder);
            // Created on demand, so the first run does not need the zip folder to exist.
            if (!zipFolder.Exists)
                zipFolder.Create();

            var currentToday = notModifiedSince;

            // Walks backward in seven-day windows of (pday - 7, pday]. If the cutoff is day 100,
            // the first window covers days 94 to 100, and the next starts at day 93. Every
            // remaining file is on or before the cutoff, so each one falls into exactly one window
            // and the loop ends.
            while (files.Count > 0)
            {
                var pday = currentToday;

                // pday is copied out of currentToday so the lambda sees this iteration's value.
                var filesInWeek = files.FindAll(f =>
                    f.LastWriteTime.Date.CompareTo(pday) <= 0 &&
                    f.LastWriteTime.Date.CompareTo(pday.AddDays(-7).Date) > 0);

                if (filesInWeek.Count > 0)
                {
                    // Integer division: day 100 gives 100/7 + 1 = 15. Day 93 gives 14, so
                    // consecutive windows get distinct week numbers within a year.
                    var week = (usCal.GetDayOfYear(pday)/7) + 1;

                    ZipAndDeleteFiles(filesInWeek, zipFolder,
                                      fileGroup.Prefix, week, usCal.GetYear(pday));

                    // Removes the zipped files so the while condition can reach zero.
                    filesInWeek.ForEach(f => files.Remove(f));
                }

                currentToday = currentToday.AddDays(-7).Date;
            }

            // Cleanup runs once per group, after all windows are zipped, and sees the archives
            // just created.
            ZipCleanup(zipFolder, fileGroup.Prefix,
                       fileGroup.ZipSizeThreshold, fileGroup.MinimumWeekHistory);
        }

        #region Delayed/Async Execution

        /// <summary>
        /// Null until DelayedExecute runs, and null again after Terminate; ExecuteAsync re-arms
        /// only while it is set.
        /// </summary>
        private Timer timer;

        private void DelayedExecute()
        {
            if (timer != null) return;
            // A due time of 0 runs the callback once on a thread-pool thread as soon as possible;
            // a period of 0 means it does not repeat on its own.
            timer = new Timer(ExecuteAsync, null, 0, 0);
        }

        /// <summary>
        /// Stops the timer first so it cannot fire again during a long run. It then runs Execute
        /// and schedules the single next callback from the RunAt time of day.
        /// </summary>
        private void ExecuteAsync(object param)
        {
            if (timer != null)
            {
                timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }

            var methodName = MethodBase.GetCurrentMethod().Name;

            try
            {
                Execute();
            }
            catch (Exception ex)
            {
                if (LoggerError != null)
                    LoggerError(classname, methodName, "ExecuteAsync failed. " + ex.Message, ex);
            }
            finally
            {
                if (timer != null)
                {
                    var now = DateTime.Now;
                    var nowTs = now.TimeOfDay;
                    // Today's date at RunAt's hour, minute and second, used only for its
                    // TimeOfDay.
                    var runAtTs = new DateTime(now.Year, now.Month, now.Day, RunAt.Hour, RunAt.Minute, RunAt.Second).TimeOfDay;

                    // If RunAt has passed today, wait until that time tomorrow; otherwise wait
                    // until later today. With RunAt 01:00, a finish at 14:30 gives 24h - 13:30 =
                    // 10:30, and a finish at 00:20 gives 00:40.
                    var timerInterval = nowTs.CompareTo(runAtTs) >= 0 ?
                        TimeSpan.FromDays(1).Subtract(nowTs.Subtract(runAtTs)) :
                        runAtTs.Subtract(nowTs);

                    //this will avoid an "infinite loop" if, for any reason, the difference is near zero
                    if (timerInterval.TotalSeconds < 1)
                        timerInterval = TimeSpan.FromDays(1);

                    if (Logger != null)
                        Logger(classname, methodName, "Set to execute in {0}", timerInterval);

                    // Checked again under the lock Terminate takes, so a timer it disposes
                    // meanwhile is not rescheduled.
                    lock (_lockObject)
                    {
                        if (timer != null)
                            timer.Change(timerInterval, Timeout.InfiniteTimeSpan);
                    }
                }
            }
        }
        /// <summary>
        /// The wait covers only the span between mre.Reset and mre.Set in ZipAndDeleteFiles. The
        /// timer is then disposed under the same lock that ExecuteAsync takes to re-arm it, and the
        /// instance is dropped.
        /// </summary>
        public static void Terminate()
        {
            if (Instance != null)
            {
                if (Instance.timer != null)
                {
                    Instance.mre.WaitOne();
                    lock (_lockObject)
                    {
                        Instance.timer.Dispose();
                        Instance.timer = null;
                    }
                }

                Instance = null;
            }
        }
        #endregion
        #region Zipping
        /// <summary>
        /// Zips the given files into a new archive named for the week and year, then deletes the
        /// sources. Deletion comes after Save, so if Save throws the originals stay in place.
        /// </summary>
        private void ZipAndDeleteFiles(List<FileInfo> files, DirectoryInfo folder, string prefix,
                                       int week, int year)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;

            if (files == null || files.Count == 0) return;

            var maxDate = DateTime.MinValue;

            //find the next usable zip file name
            var i = 0;
            // Probes sequence numbers from 000 upward; if -000 and -001 already exist, -002 is
            // used. Earlier archives for the same week are never overwritten.
            var zipFileName = string.Format(ZipFileName, prefix, year, week, i);
            zipFileName = string.Format("{0}{1}{2}", folder.FullName, Path.DirectorySeparatorChar, zipFileName);

            while (File.Exists(zipFileName))
            {
                i++;
                zipFileName = string.Format(ZipFileName, prefix, year, week, i);
                zipFileName = string.Format("{0}{1}{2}", folder.FullName, Path.DirectorySeparatorChar, zipFileName);
            }

            //the sub-folder inside the zip files -- in the form 'w45'
            var weekDesc = string.Format("w{0}", week);

            // Disposing the ZipFile at the end of the using block releases it even when Save
            // throws.
            using (var file = new ZipFile(zipFileName))
            {
                //add the files
                files.ForEach(f =>
                {
                    // Each file is placed under a "w<week>" folder inside the archive.
                    file.AddFile(f.FullName, weekDesc);

                    //assign the most recent logfile date to the zip file
                    maxDate = f.LastWriteTime.CompareTo(maxDate) > 0 ? f.LastWriteTime : maxDate;
                });

                if (Logger != null)
                    Logger(classname, methodName, "Starting: [prefix '{0}', week {1}, {2}]", prefix, week, year);

                // Unsignaled from here until the finally block, so Terminate blocks while the
                // archive is written and the sources are deleted.
                mre.Reset();

                try
                {
                    file.TempFileFolder = folder.FullName; //use the same folder for temporary files
                    // Temporary files go to the zip folder itself. The creation time is set
                    // afterwards to the newest source write time so that ZipCleanup orders
                    // archives by log age.
                    file.Save();

                    //set file date to the most recent log file date in the zip -- for cleanup purposes.
                    File.SetCreationTime(zipFileName, maxDate);

                    //delete the files after they've been added
                    files.ForEach(f => f.Delete());
                }
                finally
                {
                    if (Logger != null)
                        Logger(classname, methodName, "Completed: [prefix '{0}', week {1}, {2}]", prefix, week, year);

                    // Set in finally, so a failed Save still releases a waiting Terminate.
                    mre.Set();
                }
            }
        }

        /// <summary>
        /// Sizes are in megabytes. Deletion goes oldest first by creation time, with ties broken by
        /// name, until the total is within maxSize or only minWeekHistory archives remain. With
        /// maxSize 100, five 30 MB archives (150) lose two and end at 90. With minimum 3, four 40
        /// MB archives lose only one and stay at 120.
        /// </summary>
        private static void ZipCleanup(DirectoryInfo folder, string fileNamePrefix, double maxSize, int minWeekHistory)
        {
            // Matches the ZipFileName form, so the archives of a group whose prefix starts with this
            // one are not counted or deleted here.
            var files = new List<FileInfo>(folder.GetFiles(fileNamePrefix + "-Logs-*.zip", SearchOption.TopDirectoryOnly));

            // If the total is already within the threshold, the folder is not touched.
            var totSize = CalculateTotalSize(files);

            //compare with the max threshold
            if (totSize <= maxSize) return;

            //order by the oldest
            files.Sort((lesser, greater) =>
                           {
                               var result = lesser.CreationTime.CompareTo(greater.CreationTime);
                               if (result == 0)
                                   result = string.Compare(lesser.Name, greater.Name);
                               return result;
                           });

            while (totSize > maxSize)
            {
                //make sure we have at least the minimum
                if (files.Count <= minWeekHistory) break;

                //delete the first file
                files[0].Delete();
                files.Remove(files[0]);

                // Recomputed from the remaining list rather than by subtracting, so it always
                // matches the files that are left.
                totSize = CalculateTotalSize(files);
            }
        }

        /// <summary>
        /// Sums lengths in bytes and divides by 1024 twice: 3,145,728 bytes gives 3.0.
        /// </summary>
        private static double CalculateTotalSize(List<FileInfo> files)
        {
            double totalSize = 0;

            files.ForEach(f => totalSize += f.Length);

            totalSize = (totalSize / 1024 / 1024);

            return totalSize;
        }
        #endregion

        /// <summary>
        /// Subtracts 7 + ((dayOfYear - 1) % 7) days, so the cutoff is always 7 to 13 days before
        /// baseDate. Day 100 gives 7 + 99 % 7 = 8, landing on day 92; day 8 gives 7, landing on day
        /// 1.
        /// </summary>
        public static DateTime CalcLastModifiedDate(DateTime baseDate)
        {
            var usCal = Thread.CurrentThread.CurrentCulture.Calendar;

            var doy = usCal.GetDayOfYear(baseDate);

            return baseDate.AddDays(-1*(7 + ((doy - 1)%7))).Date;
        }

        /// <summary>
        /// Builds a "Global\" mutex name from the logging folder with backslashes turned into dots
        /// and upper-cased, so "C:\Logs" becomes "Global\C:.LOGS". Returns an unowned handle that
        /// the caller must wait on.
        /// </summary>
        public Mutex GetFolderLock()
        {
            Mutex m = null;
            string mutexName = string.Format("Global\\{0}",
                                             LoggingFolder.Replace("\\", ".").ToUpper());

            bool notFound = false;
            bool unauthorized = false;
            bool createdMutex = false;

            try
            {
                // The first open asks for default rights. The two catches tell "does not exist"
                // apart from "exists but access denied".
                m = Mutex.OpenExisting(mutexName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                notFound = true;
            }
            catch (UnauthorizedAccessException)
            {
                unauthorized = true;
            }

            if (notFound)
            {
                // initialize a mutex security rule for Everyone,
                // with rights to view and change the mutex security
                MutexSecurity sec = new MutexSecurity();
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(
                    WellKnownSidType.WorldSid, null),
                    MutexRights.Modify |
                    MutexRights.ReadPermissions |
                    MutexRights.ChangePermissions |
                    MutexRights.Synchronize,
                    AccessControlType.Allow);

                sec.AddAccessRule(rule);

                // Created unowned, with an allow rule for Everyone so that other accounts can open
                // and wait on it.
                m = new Mutex(false, mutexName, out createdMutex, sec);

                if (!createdMutex)
                {
                    // createdMutex is false when another process created the same name after
                    // OpenExisting failed.
                    throw new Exception("Unable to create the mutex.");
                }
            }
            else if (unauthorized)
            {
                try
                {
                    // if opening the existing mutex fails with an
                    // "UnauthorizedAccessException", try again
                    // with the specific rights shown
                    m = Mutex.OpenExisting(mutexName,
                        MutexRights.ReadPermissions |
                        MutexRights.ChangePermissions);

                    // get the existing mutex's access control security
                    MutexSecurity sec = m.GetAccessControl();

                    //first remove Deny rules
                    MutexAccessRule r = new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.Modify | MutexRights.Synchronize,
                        AccessControlType.Deny);

                    // Removes a Deny rule for Everyone matching these rights before adding the
                    // Allow rule, so the two rules do not conflict.
                    sec.RemoveAccessRule(r);

                    r = new MutexAccessRule(new SecurityIdentifier(
                        WellKnownSidType.WorldSid, null),
                        MutexRights.Modify | MutexRights.Synchronize,
                        AccessControlType.Allow);

                    sec.AddAccessRule(r);

                    // update the mutex's access control security
                    m.SetAccessControl(sec);

                    Console.WriteLine("Updated mutex security.");

                    // Reopened with default rights now that the security has been updated, so the
                    // caller can wait on and release it.
                    m = Mutex.OpenExisting(mutexName);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new Exception(String.Format("Unable to change mutex permissions: {0}", ex.Message));
                }
            }

            // Every path either assigns m or throws, so a returned value is never null.
            return m;
        }
        #endregion

        #region Configuration Classes
        /// <summary>
        /// Describes one set of log files. Prefix and optional extension select the files,
        /// ZipSizeThreshold is a megabyte cap on that prefix's archives, and MinimumWeekHistory is
        /// the archive count that cleanup never goes below.
        /// </summary>
        public class FileGroup
        {
            /// <summary>
            /// Defaults: any extension, 100 MB, and three archives kept.
            /// </summary>
            public FileGroup(string prefix)
                : this(prefix, string.Empty, 100, 3)//defaults
            {
            }

            public FileGroup(string prefix, string extension, double zipSizeThreshold, int minimumWeekHistory)
            {
                this.Prefix = prefix;
                this.Extension = extension;
                this.ZipSizeThreshold = zipSizeThreshold;
                this.MinimumWeekHistory = minimumWeekHistory;
            }

            public string Prefix { get; private set; }
            public string Extension { get; private set; }
            public double ZipSizeThreshold { get; private set; }
            public int MinimumWeekHistory { get; private set; }
        }
        #endregion
        
        #region Helper Methods
        private static void ValidateFileGroups(FileGroup[] groups)
        {
            if (groups == null || groups.Length == 0)
                throw new Exception("No file groups provided.");

            var listGroups = new List<FileGroup>(groups);

            // A "zip" group would have every match removed by the .zip filter in ExecuteFileGroup,
            // so it is rejected up front.
            if (listGroups.Exists(g => string.Equals(g.Extension, "zip", StringComparison.InvariantCultureIgnoreCase)))
                throw new Exception("Extension 'zip' for file groups not supported.");
        }
        
        #endregion
    }
    #endregion
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using Tortador.Logging;
using Tortador.Taldeto.OutlookDesktop;
using Tortador.Taldeto.OutlookDesktop.Forms;
using Tortador.Taldeto.OutlookDesktop.Library;
using Microsoft.Win32;
using WelvaTra;

[assembly: log4net.Config.XmlConfigurator(Watch = false)]

namespace Tortador.Taldeto.OutlookDesktop
{
    public static class TaldetoGlobal
    {
        public enum enumObjectType { NONE, APPOINTMENT, MAIL, CONTACT, TASK, MEETING};
        private static List<KeyValuePair<string, object>> _lstTaldetoConfigurations = new List<KeyValuePair<string, object>>();
        public static string OutlookPath = "";
        public static ILog logger = log4net.LogManager.GetLogger(typeof(TaldetoGlobal));
        public enum enumFieldName { Name, TaldetoVersion, PolicyGuid, Module, Enabled, SyncCategory, RequireCategory, FolderPath, Modules,
                                    CreateNew_Enabled, CreateNew_FolderPath, AssignTo_Enabled, AssignTo_FolderPath };

        internal const string _TortadorInstallRootRegKeyName = @"Software\Tortador Technology Solutions, Inc.";
        internal const string _TortadorInstallRootRegValueOverrideUrl = "OverrideUrl";
        internal const string _TortadorInstallRootRegValueBaseUrl = "BaseUrl";
        internal const string _TortadorInstallRootRegValueLastDetectedDefaultUrl = "LastDetectedDefaultUrl";
        internal const string _TortadorInstallRootRegValueRunMode = "RunMode";
        internal const string _TortadorInstallRootRegValueBasicMode = "BasicMode";
        const string _TortadorInstallRootRegValueExcludedDomains = "ExcludedDomainsList";
        const string _TortadorInstallRootRegValueLoggingLevel = "LoggingLevel";
        const string _TortadorInstallRootRegValueLookupDominoDirectory = "DominoDirectory";
        const string _TortadorInstallRootRegValueIncludeMessageId = "IncludeMessageId";
        const string _UrlLookupPathSuffixFormat = "/Home/GetSidebar?";
        const string _UrlLookupArgFormat = "email=%s";
        internal const string _TortadorInstallRootRegValueCategory = "Category";
        const string _TortadorInstallRootRegValueCategoryAppointment = "CategoryAppointment";
        const string _TortadorInstallRootRegValueCategoryMail = "CategoryMail";
        const string _TortadorInstallRootRegValueCategoryContact = "CategoryContact";
        const string _TortadorInstallRootRegValueCategoryTask = "CategoryTask";
        const string _TortadorInstallRootRegValueCategoryIncludeAttachment = "CategoryIncludeAttachment";
        const string _TortadorInstallRootRegValueCategorySkipAttachment = "CategorySkipAttachment";
        internal const string _TortadorInstallRootRegValueFolderSmartConvertPath = "FolderSmartConvertPath";
        const string _TortadorInstallRootRegValueAllowScriptErrors = "AllowScriptErrors";
        public const string _OK   = "Ok";
        public const string _CANCEL = "Cancel";
        const string _processingComplete = "Processing Complete!";
        const string _moveToSourceOnComplete = "MoveToSourceOnComplete";
        const string _syncCategory = "SyncCategory";
        internal const string _configDefaultUrl = "Insight.DefaultUrl";
        const string _Enabled = "Enabled";
        const string _requireCategory = "RequireCategory";
        const string _CreateNew_FolderPath = "CreateNew_FolderPath";
        const string _CreateNew_Enabled = "CreateNew_Enabled";

        private static bool hasGlobalInit = false;
        public static TaldetoSettings Settings
        {
            get {
                if (_settings == null) {
                    _settings = new TaldetoSettings();  // BCMC-328 This logs right away to aid in troubleshooting
                    _settings.SetupFromRegistry();
                }
                return _settings; 
            }
        }
        internal static string LoggingDirectory { get; private set; }
        private static bool _hasSetupLogging = false;
        public const string PropertyPublicStringsGuid = "{00020329-0000-0000-C000-000000000046}";
        public const string PropertySchema = @"http://schemas.microsoft.com/mapi/string/{1}/{0}/0x0000001F";
        public const string TaldetoConfigurationFolder = "TaldetoConfiguration";
        public const string SubjectRoot = "Root";
        public const string SubjectEmail = "Folder.Email";
        public const string SubjectAppointment = "Appointment";
        public const string SubjectContact = "Contact";
        public const string SubjectTask = "Task";
        public const string SubjectEmailSentItem = "Folder.Email.SentItem";
        public const string SourceFolderPathProperty = "taldeto.SourceFolderPath";
        public const string SyncCategory = "SyncCategory";
        public const string RootModules = "Modules";
        private static string _currentUserEmailAddress;
        public static Microsoft.Office.Interop.Outlook._Application App
        {
            get { return AddinModule.CurrentInstance.OutlookApp; }
        }
        public static object SelectedItem
        {
            get
            {
                try
                {
                    Selection olSelection = TaldetoGlobal.App.ActiveExplorer().Selection;
                    if (olSelection != null)
                    {
                        if (olSelection.Count > 0)
                        {
                            return olSelection[1];
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        private static bool HasUserLoggedIntoWelvaTra
        {
            get;
            set;
        }

        private static object _browserLockObject = new object();
        public static List<object> BrowserWindows
        {
            get
            {
                if (_lstBrowserObject == null)
                {
                    lock (_browserLockObject)
                    {
                        if (_lstBrowserObject == null)
                        {
                            _lstBrowserObject = new List<object>();
                        }
                    }
                }
                return _lstBrowserObject;
            }
            set { _lstBrowserObject = value; }
        }

        public static void TaldetoGlobalInit()
        {
            if (hasGlobalInit) {
                return;
            }
            lock (App) {
                if (hasGlobalInit) {
                    return;
                }

                Settings.SetupFromRegistry();  // BCMC-328 This logs right away to aid in troubleshooting

                ReadTaldetoConfigurationSetting();
                const int _MaxMegaBytesForLogFile = 100;
                const int _MaxLogFiles = 4;
            
                var logFilesToManage = new LogFilesManager.FileGroup[] {
                    new LogFilesManager.FileGroup("outlook", null, _MaxMegaBytesForLogFile, _MaxLogFiles)
                };
                LogFilesManager.Start(LoggingDirectory, LoggingDirectory, logFilesToManage);

                hasGlobalInit = true;
            }
        }



        private static void TaldetoLogSetup()
        {
            try
            {
                if (_hasSetupLogging)
                {
#if DEBUG
                    LogMessage("_hasSetupLogging == true.  TaldetoLogSetup was called more than once");
#endif
                    return;
                }

                lock (App)
                {
                    if (_hasSetupLogging)
                    {
#if DEBUG
                        LogMessage("_hasSetupLogging == true.  TaldetoLogSetup was called more than once");
#endif
                        return;
                    }

                    string logFilename = string.Format("outlook-log ({0}-{1}-{2}).txt", System.DateTime.Now.Year.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Day.ToString());
                    LoggingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\WelvaTra\Logs";
                    string logPath;
                    if (System.IO.Directory.Exists(LoggingDirectory))
                    {
                        logPath = System.IO.Path.Combine(LoggingDirectory, logFilename);
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(LoggingDirectory);
                        logPath = System.IO.Path.Combine(LoggingDirectory, logFilename);
                    }


                    log4net.Appender.RollingFileAppender appender = new log4net.Appender.RollingFileAppender();
                    appender.File = logPath;
                    appender.Layout = new log4net.Layout.PatternLayout("%date{yyyy-MM-dd HH\\:mm\\:ss,fff} %5level [%2thread] [%property{ReferenceId}] %message%n");
                    appender.AppendToFile = true;
                    appender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Once;
                    appender.StaticLogFileName = true;
                    appender.MaxFileSize = 10 * 1024;
                    appender.MaxSizeRollBackups = 10;
                    appender.ActivateOptions();

                    // Add appender to root logger so that global messages get logged
                    log4net.Repository.Hierarchy.Logger rootLogger = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root;
                    rootLogger.AddAppender(appender);
                    rootLogger.Level = log4net.Core.Level.Debug;
                    rootLogger.Repository.Configured = true;

                    rootLogger.Repository.RendererMap.Put(typeof(FaultException), new FaultExceptionRenderer());

                    // Log the version
                    {
                        String version = String.Empty;
                        try
                        {
                            version = "WelvaTra";

                            Assembly a = Assembly.GetExecutingAssembly();
                            version = version + " " + a.ImageRuntimeVersion;
                        }
                        catch { }

                        LogMessage(version);
                    }

                    _hasSetupLogging = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public static void LogMessage(String message, params object[] args)
        {
            string currentFormattedMessage = String.Format("WelvaTra: {0}", args.Length == 0 ? message : String.Format(message, args));
            logger.Debug(currentFormattedMessage);
        }

        public static void Log(String classname, String methodname, String message, params object[] args)
        {
            //NOTE: We should use this function instead, it clarifies where in the code the LogMessage is coming from
            // it is to easy to copy/paste the LogMessage and forget to change the module name. We should try to avoid usage of LogMessage
            string currentFormattedMessage = String.Format("WelvaTra: {0}.{1} {2}", classname, methodname, args.Length == 0 ? message : String.Format(message, args));
            logger.Debug(currentFormattedMessage);
        }

        #region Process Selected Object Item

        private static ClsCrmData CreateDataPropertySourcePath(string sourcePath)
        {
            return new ClsCrmData()
            {
                FieldName = TaldetoGlobal.SourceFolderPathProperty,
                FieldValue = sourcePath.Replace(@"\", @"/"),
                FieldDataType = "String"
            };
        }

        private static void ProcessMail(WindowInstanceData windowInstanceData, bool isBeingSent = false)
        {
            try
            {
                if (windowInstanceData.ItemDataRef == null)
                {
                    LogMessage("TaldetoGlobal.ProcessMail() ItemDataRef is null.");
                    return;
                }
                MailItem mailItem = windowInstanceData.ItemDataRef as MailItem;
                if (mailItem == null)
                {
                    LogMessage("TaldetoGlobal.ProcessMail() ItemDataRef isnt a MailItem.");
                    return;
                }
                bool saveAttachment = windowInstanceData.ShouldSaveAttachmentOnProcessing;
                Explorer olExplorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
                //Get outlook default folder
                var olSentFolder = olExplorer.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                var olSentFolderParent = olSentFolder.Parent as MAPIFolder;
                string[] sentMailFolderParam = olSentFolder.FolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                string sentMailFolderRootFolderName = sentMailFolderParam[0];


                //Get the configured folder
                var olConvertFolder =
                    OutlookAccessorHelper.GetFolderByPath(olSentFolderParent, Settings.SmartConvertFolderPath);
                if (olConvertFolder == null)
                {
                    //REPORT FAILURE configured folder not available
                    MessageBox.Show(@"Configuration Error." + Environment.NewLine + Environment.NewLine + @"Unable to process the item. The configured target path is unavailable.  Check the configured settings, then try again." + Environment.NewLine + Environment.NewLine + @"\\" + sentMailFolderRootFolderName + Settings.SmartConvertFolderPath, @"Unable to Process - Missing Folder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    LogMessage(string.Format(@"TaldetoGlobal.ProcessMail() Unable to access configured folder.  FolderSmartConvertPath='{0}'", Settings.SmartConvertFolderPath));
                    return;
                }

                if (olConvertFolder.FullFolderPath == olSentFolderParent.FullFolderPath)
                {
                    LogMessage(string.Format(@"TaldetoGlobal.ProcessMail() Unable to use configured folder.  FolderSmartConvertPath='{0}'", Settings.SmartConvertFolderPath));
                    return;
                }

                var olFolderDrafts = olExplorer.CurrentFolder;
                string[] draftMailFolderParam = olFolderDrafts.FolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                string draftMailFolderRootFolderName = draftMailFolderParam[0];
                bool isBeingDrafted = string.Equals(draftMailFolderRootFolderName, sentMailFolderRootFolderName, StringComparison.OrdinalIgnoreCase);

                LogMessage(string.Format("TaldetoGlobal.ProcessMail() Processing... {0}", windowInstanceData.CurrentObjectTypeName));
                bool hasChangesToMail = false;

                //Grab origin folder path
                //BCMC-748 Incorrect folder on sent
                string prevMailFolderPath = null;
                try
                {
                    bool hasSourceFolderPath = windowInstanceData.ModifiedProperties.Exists(x => x.FieldName.Equals(SourceFolderPathProperty, StringComparison.CurrentCultureIgnoreCase));
                    if (!hasSourceFolderPath)
                    {
                        if (isBeingDrafted)
                        {
                            if (isBeingSent)
                            {
                                prevMailFolderPath = mailItem.SaveSentMessageFolder.FolderPath;
                            }
                            else
                            {
                                prevMailFolderPath = olExplorer.CurrentFolder.FolderPath;
                            }
                        }
                        else
                        {
                            var olDeletedFolder = TaldetoGlobal.App.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
                            prevMailFolderPath = olDeletedFolder.FolderPath;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to determine orginPath.", ex);
                }

                if (!string.IsNullOrEmpty(prevMailFolderPath) && prevMailFolderPath.Length > olSentFolderParent.FullFolderPath.Length)
                {
                    //remove \\<servername>
                    prevMailFolderPath =
                        prevMailFolderPath.Substring(olSentFolderParent.FullFolderPath.Length + 1);
                    windowInstanceData.ModifiedProperties.Add(CreateDataPropertySourcePath(prevMailFolderPath));
                    hasChangesToMail = true;
                }

                //Save MailItem Taldeto properties
                if (windowInstanceData.ModifiedProperties != null && windowInstanceData.ModifiedProperties.Count > 0)
                {
                    LogMessage("TaldetoGlobal.ProcessMail() Adding mail property bag...");
                    foreach (ClsCrmData data in windowInstanceData.ModifiedProperties)
                    {
                        LogMessage(String.Format(@"TaldetoGlobal.ProcessMailCategory() Adding property(ies)... Key={0} Value={1} DataType={2}", data.FieldName, data.FieldValue, data.FieldDataType));
                        ItemProperty var = mailItem.ItemProperties.Add(data.FieldName, OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                        var.Value = data.FieldValue;
                    }
                    windowInstanceData.ModifiedProperties.Clear();
                    hasChangesToMail = true;
                }

                //Save MailItem Category
                {
                    var reqCategoryStr = GetValueFromTaldetoConfigurationDictionary(SubjectEmail, _requireCategory);
                    if (string.IsNullOrEmpty(reqCategoryStr))
                    {
                        reqCategoryStr = "false";
                    }
                    if (reqCategoryStr.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        //categorize
                        if (string.IsNullOrEmpty(mailItem.Categories))
                        {
                            LogMessage("TaldetoGlobal.ProcessMail() category before adding = null ");
                            mailItem.Categories = Settings.Category;
                        }
                        else
                        {
                            LogMessage(string.Format("TaldetoGlobal.ProcessMail() category before adding = {0} ", mailItem.Categories));
                            if (!FindTheMatchInString(mailItem.Categories, Settings.Category))
                            {
                                mailItem.Categories = mailItem.Categories + "," + Settings.Category;
                            }
                        }

                        hasChangesToMail = true;
                    }

                    string categoryAttachment = saveAttachment ? Settings.CategoryIncludeAttachment : Settings.CategorySkipAttachment;
                    if (mailItem.Attachments.Count > 0)
                    {
                        if (saveAttachment)
                        {
                            if (!string.IsNullOrEmpty(mailItem.Categories))
                            {
                                mailItem.Categories = mailItem.Categories + "," + categoryAttachment;
                            }
                            else
                            {
                                mailItem.Categories = categoryAttachment;
                            }
                            hasChangesToMail = true;
                        }
                    }
                    LogMessage(string.Format("TaldetoGlobal.ProcessMail() after category is added = {0} ", mailItem.Categories));
                    LogMessage(string.Format("TaldetoGlobal.ProcessMail() saving email ... "));

                    if (isBeingDrafted || isBeingSent)
                    {
                        if (isBeingSent)
                        {
                            mailItem.SaveSentMessageFolder = olConvertFolder;
                        }
                        else
                        {
                            mailItem.Move(olConvertFolder);
                        }
                        LogMessage(string.Format("TaldetoGlobal.ProcessMail() moved email to folder={0} ", Settings.SmartConvertFolderPath));
                    }
                    else
                    {
                        //BCMC_828: if the email never leave the inbox, must be treated like other outlook objects. Someone can move here from another folder.with unread email.
                        //Copy first. we dont' want to mark it unread.
                        var emailItem = mailItem.Copy() as MailItem;
                        LogMessage(string.Format("TaldetoGlobal.ProcessMail() copying email to folder={0} ", Settings.SmartConvertFolderPath));
                        if (emailItem != null)
                        {
                            emailItem.UnRead = true;
                            emailItem.Move(olConvertFolder);
                        }
                    }
                    LogMessage(string.Format("TaldetoGlobal.ProcessMail) Process completed ... "));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static void ProcessAppointment(WindowInstanceData windowInstanceData)
        {
            try
            {
                var olAppointment = (AppointmentItem)windowInstanceData.ItemDataRef;
                bool saveAttachment = windowInstanceData.ShouldSaveAttachmentOnProcessing;
                string categoryAttachment = saveAttachment ? Settings.CategoryIncludeAttachment : Settings.CategorySkipAttachment;
                Explorer olExplorer = TaldetoGlobal.App.ActiveExplorer();
                string categoryConfig = GetValueFromTaldetoConfigurationDictionary(SubjectAppointment, SyncCategory);
                if (!string.IsNullOrEmpty(categoryConfig))
                {
                    Settings.CategoryAppointment = categoryConfig;
                }
                string category = Settings.Category.Equals(Settings._categoryAppointment, StringComparison.OrdinalIgnoreCase) ? Settings.Category : Settings.CategoryAppointment;

                LogMessage(String.Format("TaldetoGlobal.ProcessAppointment() Processing... {0}", enumObjectType.APPOINTMENT));

                //Save AppointmentItem Folder Path
                windowInstanceData.ModifiedProperties.Add(CreateDataPropertySourcePath(olExplorer.CurrentFolder.FolderPath));

                //Save AppointmentItem Taldeto properties
                if (windowInstanceData.ModifiedProperties != null && windowInstanceData.ModifiedProperties.Count > 0)
                {
                    LogMessage("TaldetoGlobal.ProcessAppointment() Adding Appointment property bag...");
                    foreach (ClsCrmData data in windowInstanceData.ModifiedProperties)
                    {
                        LogMessage(String.Format(@"TaldetoGlobal.ProcessAppointment() Adding property(ies)... Key={0} Value={1} DataType={2}", data.FieldName, data.FieldValue, data.FieldDataType));
                        ItemProperty var = olAppointment.ItemProperties.Add(data.FieldName, OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                        var.Value = data.FieldValue;
                    }
                    windowInstanceData.ModifiedProperties.Clear();
                }

                //Save AppointmentItem Category
                if (string.IsNullOrEmpty(olAppointment.Categories))
                {
                    LogMessage(String.Format(@"TaldetoGlobal.ProcessAppointment() category before adding ={0} ", "null"));
                    olAppointment.Categories = category;
                }
                else
                {
                    LogMessage(string.Format("TaldetoGlobal.ProcessAppointment() category before adding ={0} ", olAppointment.Categories));

                    if (!FindTheMatchInString(olAppointment.Categories, category))
                    {
                        olAppointment.Categories = olAppointment.Categories + "," + category;
                    }
                }

                if (windowInstanceData.HasAttachment)
                {
                    if (saveAttachment || !saveAttachment)
                    {
                        olAppointment.Categories = olAppointment.Categories + "," + categoryAttachment;
                    }
                }

                LogMessage(String.Format(@"TaldetoGlobal.ProcessAppointment() category after adding ={0} ", olAppointment.Categories));
                olAppointment.Save();
                LogMessage(string.Format("TaldetoGlobal.ProcessAppointment() saving appointment ... "));

                LogMessage(String.Format(@"TaldetoGlobal.ProcessAppointment() Process completed ... ", category));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private static void ProcessMeeting(WindowInstanceData windowInstanceData)
        {
            try
            {
                var olMeeting = (MeetingItem)windowInstanceData.ItemDataRef;
                bool saveAttachment = windowInstanceData.ShouldSaveAttachmentOnProcessing;
                string categoryAttachment = saveAttachment ? Settings.CategoryIncludeAttachment : Settings.CategorySkipAttachment;
                Explorer olExplorer = TaldetoGlobal.App.ActiveExplorer();
                string category = Settings.Category.Equals(Settings._categoryAppointment, StringComparison.OrdinalIgnoreCase) ? Settings.Category : Settings.CategoryAppointment;

                LogMessage(String.Format("TaldetoGlobal.ProcessMeeting() Processing... {0}", enumObjectType.APPOINTMENT));

                //Save MeetingItem Folder Path
                windowInstanceData.ModifiedProperties.Add(CreateDataPropertySourcePath(olExplorer.CurrentFolder.FolderPath));

                //Save MeetingItem Taldeto properties
                if (windowInstanceData.ModifiedProperties != null && windowInstanceData.ModifiedProperties.Count > 0)
                {
                    LogMessage("TaldetoGlobal.ProcessMeeting() Adding Appointment property bag...");
                    foreach (ClsCrmData data in windowInstanceData.ModifiedProperties)
                    {
                        LogMessage(String.Format(@"TaldetoGlobal.ProcessMeeting() Adding property(ies)... Key={0} Value={1} DataType={2}", data.FieldName, data.FieldValue, data.FieldDataType));
                        ItemProperty var = olMeeting.ItemProperties.Add(data.FieldName, OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                        var.Value = data.FieldValue;
                    }
                    windowInstanceData.ModifiedProperties.Clear();
                }

                //Save MeetingItem Category
                if (string.IsNullOrEmpty(olMeeting.Categories))
                {
                    LogMessage(String.Format(@"TaldetoGlobal.ProcessMeeting() category before adding = {0} ", "null"));
                    olMeeting.Categories = category;   //BCMC-311 replace category for category appointment
                }
                else
                {
                    LogMessage(string.Format(@"TaldetoGlobal.ProcessMeeting() category before adding = {0} ", olMeeting.Categories));

                    if (!FindTheMatchInString(olMeeting.Categories, Settings._categoryAppointment))
                    {
                        olMeeting.Categories = olMeeting.Categories + "," + category;  //BCMC-311 replace category 
                    }
                }

                if (olMeeting.Attachments.Count > 0)
                {
                    if (saveAttachment || !saveAttachment)
                    {
                        olMeeting.Categories = olMeeting.Categories + "," + categoryAttachment;
                    }
                }
                LogMessage(String.Format(@"TaldetoGlobal.ProcessMeeting() category after adding = {0} ", olMeeting.Categories));
                olMeeting.Save();
                LogMessage(string.Format("TaldetoGlobal.ProcessMeeting() saving meeting... "));

                LogMessage(String.Format(@"TaldetoGlobal.ProcessMeeting() Process completed ... ", category));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static void ProcessContact(WindowInstanceData windowInstanceData)
        {
            try
            {
                var olContact = (ContactItem)windowInstanceData.ItemDataRef;
                Explorer olExplorer = TaldetoGlobal.App.ActiveExplorer();
                string category = Settings.Category.Equals(Settings._categoryContact, StringComparison.OrdinalIgnoreCase) ? Settings.Category : Settings._categoryContact;

                LogMessage(String.Format("TaldetoGlobal.ProcessContact() Processing... {0}", enumObjectType.CONTACT));

                //Save ProcessContact Folder Path
                windowInstanceData.ModifiedProperties.Add(CreateDataPropertySourcePath(olExplorer.CurrentFolder.FolderPath));

                //Save ContactItem Taldeto properties
                if (windowInstanceData.ModifiedProperties != null && windowInstanceData.ModifiedProperties.Count > 0)
                {
                    LogMessage("TaldetoGlobal.ProcessContact() Adding Contact property bag...");
                    foreach (ClsCrmData data in windowInstanceData.ModifiedProperties)
                    {
                        LogMessage(String.Format(@"TaldetoGlobal.ProcessContact() Adding property(ies)... Key={0} Value={1} DataType={2}", data.FieldName, data.FieldValue, data.FieldDataType));
                        ItemProperty var = olContact.ItemProperties.Add(data.FieldName, OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                        var.Value = data.FieldValue;
                    }
                }
                windowInstanceData.ModifiedProperties.Clear();
                //Save ContactItem Category
                if (string.IsNullOrEmpty(olContact.Categories))
                {
                    LogMessage("TaldetoGlobal.ProcessContact() category before adding = null ");
                    olContact.Categories = category;  //BCMC-311 replace category for category contact
                }
                else
                {
                    if (!FindTheMatchInString(olContact.Categories, category))
                    {
                        olContact.Categories = olContact.Categories + "," + category;  //BCMC-311 replace category 
                    }
                }
                LogMessage(String.Format(@"TaldetoGlobal.ProcessContact() category after adding = {0} ", olContact.Categories));

                olContact.Save();
                LogMessage("TaldetoGlobal.ProcessContact() saving contact... ");

                LogMessage(String.Format(@"TaldetoGlobal.ProcessContact() Process completed ... ", category));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private static void ProcessTask(WindowInstanceData windowInstanceData)
        {
            try
            {
                var olTask = (TaskItem)windowInstanceData.ItemDataRef;
                Explorer olExplorer = TaldetoGlobal.App.ActiveExplorer();
                string category = Settings.Category.Equals(Settings._categoryTask, StringComparison.OrdinalIgnoreCase) ? Settings.Category : Settings._categoryTask;

                LogMessage(String.Format("TaldetoGlobal.ProcessTask() Processing... {0}", enumObjectType.TASK));

                //Save TaskItem Folder Path
                windowInstanceData.ModifiedProperties.Add(CreateDataPropertySourcePath(olExplorer.CurrentFolder.FolderPath));

                //Save TaskItem Taldeto properties
                if (windowInstanceData.ModifiedProperties != null && windowInstanceData.ModifiedProperties.Count > 0)
                {
                    LogMessage("TaldetoGlobal.ProcessTask() Adding Task property bag...");
                    foreach (ClsCrmData data in windowInstanceData.ModifiedProperties)
                    {
                        LogMessage(String.Format(@"TaldetoGlobal.ProcessTask() Adding property(ies)... Key={0} Value={1} DataType={2}", data.FieldName, data.FieldValue, data.FieldDataType));
                        ItemProperty var = olTask.ItemProperties.Add(data.FieldName, OlUserPropertyType.olText, System.Type.Missing, System.Type.Missing);
                        var.Value = data.FieldValue;
                    }
                    windowInstanceData.ModifiedProperties.Clear();
                }

                //Save TaskItem Category
                if (string.IsNullOrEmpty(olTask.Categories))
                {
                    LogMessage(String.Format(@"TaldetoGlobal.ProcessTask() category before adding = {0} ", "null"));
                    olTask.Categories = category;  
                }
                else
                {
                    LogMessage(string.Format(@"TaldetoGlobal.ProcessTask() category before adding = {0} ", olTask.Categories));

                    if (!FindTheMatchInString(olTask.Categories, Settings._categoryTask))
                    {
                        olTask.Categories = olTask.Categories + "," + category;  //BCMC-311 replace category 
                    }
                }
                LogMessage(String.Format(@"TaldetoGlobal.ProcessTask() category after adding = {0} ", olTask.Categories));

                olTask.Save();
                LogMessage("TaldetoGlobal.ProcessTask() saving task... ");

                LogMessage(String.Format(@"TaldetoGlobal.ProcessTask() Process completed ... ", category));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }


        public static bool FindTheMatchInString(string categories, string categoryToMatch)
        {
            if (string.IsNullOrWhiteSpace(categories))
            {
                return false;
            }
            return Array.Exists(categories.Split(','), category => category.Trim().Equals(categoryToMatch, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion
        public static void ProcessSelectedItem(WindowInstanceData windowInstanceData, bool isBeingSent = false)
        {
            try
            {
                switch (windowInstanceData.CurrentObjectTypeName)
                {
                    case "email":
                        ProcessMail(windowInstanceData, isBeingSent);
                        break;
                    case "appointment":
                        ProcessAppointment(windowInstanceData);
                        break;
                    case "meeting":
                        ProcessMeeting(windowInstanceData);
                        break;
                    case "contact":
                        ProcessContact(windowInstanceData);
                        break;
                    case "task":
                        ProcessTask(windowInstanceData);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Tracks the item currently selected in the active explorer.
        /// </summary>
        public static void OnItemSelected()
        {
            Explorer olExplorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
            WindowInstanceData windowInstanceData = null;
            LogMessage("TaldetoGlobal.OnItemSelected()");
            try
            {
                if (olExplorer.Selection.Count == 0)
                {
                    MessageBox.Show("Item not selected, unable to process request");
                    logger.Debug("Item not selected, unable to process request");
                    return;
                }

                if (olExplorer.Selection[1] is MeetingItem)
                {
                    windowInstanceData = new WindowInstanceData((MeetingItem)olExplorer.Selection[1]);
                }

                if (olExplorer.Selection[1] is AppointmentItem)
                {
                    windowInstanceData = new WindowInstanceData((AppointmentItem)olExplorer.Selection[1]);
                }

                if (olExplorer.Selection[1] is MailItem)
                {
                    windowInstanceData = new WindowInstanceData((MailItem)olExplorer.Selection[1]);
                }

                if (olExplorer.Selection[1] is ContactItem)
                {
                    windowInstanceData = new WindowInstanceData((ContactItem)olExplorer.Selection[1]);
                }

                if (olExplorer.Selection[1] is TaskItem)
                {
                    windowInstanceData = new WindowInstanceData((TaskItem)olExplorer.Selection[1]);
                }
                if (windowInstanceData == null)
                    return;
                TrackItem(windowInstanceData, false);
            }
            catch (Exception ex)
            {
                TaldetoGlobal.logger.Error(ex);
            }
            finally
            {
                if (windowInstanceData != null)
                    windowInstanceData.Dispose();
            }
        }

        public static bool TrackItem(WindowInstanceData windowInstanceData, bool isBeingSent = false)
        {
            try
            {
                if (Settings.UseBasicMode)
                {
                    ProcessSelectedItem(windowInstanceData, isBeingSent);
                    return true;
                }

                var frmWelvaTra = new FrmWelvaTra(windowInstanceData);
                var lstPostData = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("ModuleName", windowInstanceData.CurrentObjectTypeName),
                    new KeyValuePair<string, string>("HasAttachment", windowInstanceData.HasAttachment.ToString()),
                    new KeyValuePair<string, string>("IsTracked", windowInstanceData.HasAlreadyBeenTracked.ToString()),
                };
                string postDataString = GetPostDataString(lstPostData);
                string postBrowserReferer = null;
                const string urlSuffix = "Track/Track";
                string url = Settings.UrlBase + urlSuffix;
                TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.OnItemSelected() BaseUrl={0}", Settings.UrlBase));
                TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.OnItemSelected() PostData={0}", postDataString));
                BrowserWindows.Add(frmWelvaTra);
                frmWelvaTra.initWebBrowser(600, 350, url, true, postDataString, postBrowserReferer);

                if (frmWelvaTra.WebDialogResult)
                {
                    ProcessSelectedItem(windowInstanceData, isBeingSent);
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Create a Post data string
        /// </summary>
        /// <param name="_lstPostData"></param>
        /// <returns></returns>
        private static String GetPostDataString(List<KeyValuePair<string, string>> _lstPostData)
        {
            var postDataString = new StringBuilder("");
            foreach (var keyValuePair in _lstPostData)
            {
                if (postDataString.Length == 0)
                {
                    postDataString.Append(keyValuePair.Key + "=" + keyValuePair.Value);
                }
                else
                {
                    postDataString.Append("&" + keyValuePair.Key + "=" + keyValuePair.Value);
                }
            }
            return postDataString.ToString();
        }

        /// <summary>
        /// This method determines the current selected objects Outlook Type.
        /// </summary>
        /// The following Object Types are supported:
        /// Email, Appointment, Contact and Task
        private static enumObjectType GetObjectType()
        {
            enumObjectType foundObj = enumObjectType.NONE;
            Explorer olExplorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
            if (olExplorer.Selection.Count > 0)
            {
                if (olExplorer.Selection[1] is AppointmentItem)
                {
                    foundObj = enumObjectType.APPOINTMENT;
                }
                if (olExplorer.Selection[1] is MailItem)
                {
                    foundObj = enumObjectType.MAIL;
                }
                if (olExplorer.Selection[1] is ContactItem)
                {
                    foundObj = enumObjectType.CONTACT;
                }
                if (olExplorer.Selection[1] is TaskItem)
                {
                    foundObj = enumObjectType.TASK;
                }
            }
            LogMessage(String.Format("TaldetoGlobal.GetObjectType() Object Type = {0}", foundObj));
            return foundObj;
        }
        /// <summary>
        /// Read the configuration setting from the outlook configuration folder.
        /// </summary>
        public static void ReadTaldetoConfigurationSetting()
        {
            try
            {
                lstTaldetoConfiguration.Clear();

                //try saving the MAPIFolder once instead of from property multiple times
                Microsoft.Office.Interop.Outlook.MAPIFolder rootFolder;
                #region Get RootFolder
                try
                {
                    rootFolder = TaldetoGlobal.App.Session.DefaultStore.GetRootFolder();
                }
                catch (Exception ex)
                {
                    TaldetoGlobal.LogMessage(string.Format("ERROR: GetConfigurationFolder Init Failed. Msg={0}", ex.Message));
                    TaldetoGlobal.LogMessage(ex.StackTrace);
                    return;
                }
                if (rootFolder == null)
                {
                    TaldetoGlobal.LogMessage("ClsTaldetoConfiguration.GetConfiguration() CRITICAL ERROR! Root folder unavailable.");
                    return;
                }
                #endregion

                MAPIFolder riveConfigurationFolder;
                #region Get Taldeto Folder
                try
                {
                    //Get TALDETO Configuration folder
                    riveConfigurationFolder = OutlookAccessorHelper.GetSubFolderByName(rootFolder, TaldetoConfigurationFolder);
                }
                catch (Exception ex)
                {
                    TaldetoGlobal.LogMessage(string.Format("ERROR: GetConfigurationFolder Init Failed. Msg={0}", ex.Message));
                    TaldetoGlobal.LogMessage(ex.StackTrace);
                    return;
                }
                if (riveConfigurationFolder == null)
                {
                    TaldetoGlobal.LogMessage("ClsTaldetoConfiguration.GetConfiguration() Unable to find configuration folder. RootFolder='{0}' FolderName='{1}'", rootFolder.FullFolderPath, TaldetoConfigurationFolder);
                    return;
                }
                #endregion

                //Operate
                {
                    //Initialize Root Configuration
                    Dictionary<string, string> dicTaldetoConfiguration = ClsTaldetoConfiguration.GetConfiguration(SubjectRoot, riveConfigurationFolder);
                    if (dicTaldetoConfiguration.Count > 0)
                    {
                        Settings.SettingSource = TaldetoSettings.SettingSourceEnum.SyncConfiguration;
                        lstTaldetoConfiguration.Add(new KeyValuePair<string, Dictionary<string, string>>(SubjectRoot, dicTaldetoConfiguration));

                        string category = GetValueFromTaldetoConfigurationDictionary(SubjectRoot, SyncCategory);
                        if (!string.IsNullOrWhiteSpace(category))
                        {
                            Settings.Category = category;
                        }
                        string modules = GetValueFromTaldetoConfigurationDictionary(SubjectRoot, RootModules);
                        if (!string.IsNullOrEmpty(modules))
                        {
                            //Only Activate Defined Modules
                            string[] arrModules = modules.Split(',');
                            foreach (string module in arrModules)
                            {
                                if (
                                    module.Equals(SubjectContact, StringComparison.CurrentCultureIgnoreCase)
                                    || module.Equals(SubjectAppointment, StringComparison.CurrentCultureIgnoreCase)
                                    || module.Equals(SubjectTask, StringComparison.CurrentCultureIgnoreCase)
                                    )
                                {
                                    dicTaldetoConfiguration = ClsTaldetoConfiguration.GetConfiguration(module, riveConfigurationFolder);
                                    if (dicTaldetoConfiguration.Count > 0)
                                    {
                                        lstTaldetoConfiguration.Add(new KeyValuePair<string, Dictionary<string, string>>(module, dicTaldetoConfiguration));

                                        //Initialize module enabled state
                                        string appointmentEnabled = GetValueFromTaldetoConfigurationDictionary(module, _Enabled);
                                        if (!string.IsNullOrEmpty(appointmentEnabled))
                                        {
                                            bool setting = string.Equals(appointmentEnabled, "true", StringComparison.OrdinalIgnoreCase);
                                            switch (module)
                                            {
                                                case SubjectAppointment:
                                                    Settings.AppointmentEnabled = setting;
                                                    break;
                                                case SubjectContact:
                                                    Settings.ContactEnabled = setting;
                                                    break;
                                                case SubjectTask:
                                                    Settings.TaskEnabled = setting;
                                                    break;
                                            }
                                        }

                                        string categoryModule = GetValueFromTaldetoConfigurationDictionary(module, SyncCategory);
                                        if (!string.IsNullOrEmpty(categoryModule))
                                        {
                                            switch (module)
                                            {
                                                case SubjectAppointment:
                                                    Settings.CategoryAppointment = categoryModule;
                                                    break;
                                                case SubjectContact:
                                                    Settings.CategoryContact = categoryModule;
                                                    break;
                                                case SubjectTask:
                                                    Settings.CategoryTask = categoryModule;
                                                    break;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                    dicTaldetoConfiguration = ClsTaldetoConfiguration.GetConfiguration(SubjectEmail, riveConfigurationFolder);
                    if (dicTaldetoConfiguration.Count > 0)
                    {
                        lstTaldetoConfiguration.Add(new KeyValuePair<string, Dictionary<string, string>>(SubjectEmail, dicTaldetoConfiguration));
                        string @enabled = GetValueFromTaldetoConfigurationDictionary(SubjectEmail, _CreateNew_Enabled);
                        if (!string.IsNullOrWhiteSpace(@enabled))
                        {
                            Settings.SmartConvertEnabled = string.Equals(@enabled, "true", StringComparison.OrdinalIgnoreCase);
                        }

                        string createFolderPath = GetValueFromTaldetoConfigurationDictionary(SubjectEmail, _CreateNew_FolderPath);
                        if (!string.IsNullOrWhiteSpace(createFolderPath))
                        {
                            Settings.SmartConvertFolderPath = createFolderPath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        public static bool DeleteTaldetoConfigurationSetting(out string errorMessage)
        {
            MAPIFolder rootFolder = null;
            MAPIFolder riveConfigurationFolder = null;
            //Operate
            try
            {
                try
                {
                    rootFolder = TaldetoGlobal.App.Session.DefaultStore.GetRootFolder();
                }
                catch (Exception ex)
                {
                    errorMessage = string.Format("ERROR: GetConfigurationFolder Init Failed. Msg={0}", ex.Message);
                    TaldetoGlobal.LogMessage(errorMessage);
                    TaldetoGlobal.LogMessage(ex.StackTrace);
                    throw;
                }
                if (rootFolder == null)
                {
                    errorMessage = "ClsTaldetoConfiguration.GetConfiguration() CRITICAL ERROR! Root folder unavailable.";
                    TaldetoGlobal.LogMessage(errorMessage);

                    return false;
                }

                try
                {
                    //Get TALDETO Configuration folder
                    riveConfigurationFolder = OutlookAccessorHelper.GetSubFolderByName(rootFolder, TaldetoConfigurationFolder);
                }
                catch (Exception ex)
                {
                    errorMessage = string.Format("ERROR: GetConfigurationFolder Init Failed. Msg={0}", ex.Message);
                    TaldetoGlobal.LogMessage(errorMessage);
                    TaldetoGlobal.LogMessage(ex.StackTrace);
                    throw;
                }
                if (riveConfigurationFolder == null)
                {
                    errorMessage = string.Format("ClsTaldetoConfiguration.GetConfiguration() Unable to find configuration folder. RootFolder='{0}' FolderName='{1}'", rootFolder.FullFolderPath, TaldetoConfigurationFolder);
                    TaldetoGlobal.LogMessage(errorMessage);
                    return false;
                }

                riveConfigurationFolder.Delete();
                errorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("ERROR: Delete failed. Msg={0}", ex.Message);
                TaldetoGlobal.LogMessage(errorMessage);
                TaldetoGlobal.LogMessage(ex.StackTrace);
                return false;
            }
            finally
            {
                try
                {
                    if (riveConfigurationFolder != null)
                        Marshal.ReleaseComObject(riveConfigurationFolder);
                    if (rootFolder != null)
                        Marshal.ReleaseComObject(rootFolder);
                }
                catch { }
            }

            return true;
        }



        public static string GetValueFromTaldetoConfigurationDictionary(string subject, string fieldName)
        {
            string foundConfiguration = null;
            var kvp = lstTaldetoConfiguration.Find(x => x.Key.Equals(subject, StringComparison.OrdinalIgnoreCase));
            if (kvp.Key != null)
            {
                if (kvp.Value.TryGetValue(fieldName, out foundConfiguration))
                {
                    return foundConfiguration;
                }
            }
            return foundConfiguration;
        }



        #region Taldeto Setting Handling
        public static string ReadRegistry(string KeyName, string ValueName)
        {
            string registryEntry = null;

            try
            {
                registryEntry = WinRegistry.readString(WinRegistry.HKEY_LOCAL_MACHINE, KeyName, ValueName, WinRegistry.KEY_WOW64_32KEY);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            try
            {
                if (string.IsNullOrEmpty(registryEntry))
                    registryEntry = WinRegistry.readString(WinRegistry.HKEY_LOCAL_MACHINE, KeyName, ValueName, WinRegistry.KEY_WOW64_64KEY);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            if (!String.IsNullOrEmpty(registryEntry))
            {
                TaldetoGlobal.LogMessage(ValueName + " = " + registryEntry);
            }
            return registryEntry;
        }

        /// <summary>
        /// Does all minimal required settings exist.
        /// </summary>
        /// <returns></returns>
        public static bool isRequiredCategoryDefined()
        {
            return Settings.isSmartConvertFolderPathDefined;
        }
        /// <summary>
        /// Test if minimal registry settings are done.
        /// </summary>
        /// <returns></returns>
        public static string CheckifRequiredRegKeyDefined()
        {
            var sb = new StringBuilder(Environment.NewLine);
            //Check if SyncCategory is enabled and set
            if (!Settings.isCategoryDefined)
            {
                sb.Append("Category not defined" + Environment.NewLine);
            }
            if (!Settings.isSmartConvertFolderPathDefined)
            {
                sb.Append("Folder for smart email convertor not defined" + Environment.NewLine);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Display the main configuration dialog.
        /// </summary>
        /// <param name="showDiag"></param>
        public static void DisplayMissingCategory(bool showDiag = false)
        {
            FrmConfigMissing frmDialog = new FrmConfigMissing(showDiag);
            frmDialog.ShowDialog();
        }

        private static TaldetoSettings _settings;
        public class TaldetoSettings
        {
            private bool _hasInitialized;
            public bool HasInitialized
            {
                get
                {
                    return _hasInitialized;
                }
                set { _hasInitialized = value; }
            }

            private string _urlBase = "https://insight.example/";
            public string UrlBase
            {
                get { return _urlBase; }
                set {
                    if (value != null)
                    {
                        if (!value.EndsWith("/"))
                        {
                            value += "/";
                        }
                    }
                    _urlBase = value;
                    isUrlBaseDefined = true;

                    try
                    {
                        if (_onChangedSettingUrlBase != null)
                        {
                            _onChangedSettingUrlBase.Invoke(this, new EventArgs());
                        }
                    }
                    catch
                    {

                    }
                }
            }

            private bool isUrlBaseDefined;

            private EventHandler _onChangedSettingUrlBase;
            public virtual event EventHandler OnChangedSettingUrlBase
            {
                add { this._onChangedSettingUrlBase += value; }
                remove { this._onChangedSettingUrlBase -= value; }
            }

            private List<String> _excludedDomain = new List<string>();

            public List<string> ExcludedDomain
            {
                get { return _excludedDomain; }
                set
                {
                    _excludedDomain = value;
                    if (_excludedDomain.Count > 0)
                        isExcludedDomainsListDefined = true;
                }

            }

            private bool isExcludedDomainsListDefined;

            private string _dominoDirectoryLookup = "";

            public string DominoDirectoryLookup
            {
                get { return _dominoDirectoryLookup; }
                set { _dominoDirectoryLookup = value; isDominoDirectoryLookupDefined = true; }
            }
            private bool isDominoDirectoryLookupDefined;

            public bool ConfigAddMessageId
            {
                get { return _configAddMessageId; }
                set { _configAddMessageId = value; isConfigAddMessageId = true; }
            }
            private bool _configAddMessageId = true;
            private bool isConfigAddMessageId;
            private bool isIncludeMessageIdDefined;
            private string _loggingLevel = string.Empty;

            public string LoggingLevel
            {
                get
                {
                    return _loggingLevel;
                }
            }
            private bool isLoggingLevelDefined;
            #region settings
            private string _category = "";
            internal bool isCategoryDefined;
            public string Category
            {
                get { return _category; }
                set
                {
                    _category = value;
                    isCategoryDefined = true;
                    if (string.IsNullOrEmpty(_categoryMail))
                        _categoryMail = _category;
                    if (string.IsNullOrEmpty(_categoryAppointment))
                        _categoryAppointment = _category;
                    if (string.IsNullOrEmpty(_categoryContact))
                        _categoryContact = _category;
                    if (string.IsNullOrEmpty(_categoryTask))
                        _categoryTask = _category;
                }
            }

            internal string _categoryAppointment = "";
            public bool isCategoryAppointmentDefined;
            public string CategoryAppointment
            {
                get { return _categoryAppointment; }
                set { _categoryAppointment = value; isCategoryAppointmentDefined = true; }
            }
            internal bool _appointmentEnabled = true;
            public bool isAppointmentEnabledDefined;

            public bool AppointmentEnabled
            {
                get { return _appointmentEnabled; }
                set { _appointmentEnabled = value; isAppointmentEnabledDefined = true; }
            }

            internal string _categoryMail = "";
            public bool isCategoryMailDefined;

            public string CategoryMail
            {
                get { return _categoryMail; }
                set { _categoryMail = value; isCategoryMailDefined = true; }
            }

            internal string _categoryContact = "";
            public bool isCategoryContactDefined;

            public string CategoryContact
            {
                get { return _categoryContact; }
                set { _categoryContact = value; isCategoryContactDefined = true; }
            }

            internal bool _contactEnabled = true;
            public bool isContactEnabledDefined;

            public bool ContactEnabled
            {
                get { return _contactEnabled; }
                set { _contactEnabled = value; isContactEnabledDefined = true; }
            }

            internal string _categoryTask = "";
            public bool isCategoryTaskDefined;

            public string CategoryTask
            {
                get { return _categoryTask; }
                set { _categoryTask = value; isCategoryTaskDefined = true; }
            }

            internal bool _taskEnabled = true;
            public bool isTaskEnabledDefined;

            public bool TaskEnabled
            {
                get { return _taskEnabled; }
                set { _taskEnabled = value; isTaskEnabledDefined = true; }
            }

            public bool isCategoryIncludeAttachmentDefined = true;
            internal string _categoryIncludeAttachment = "Save Attatchment";

            public string CategoryIncludeAttachment
            {
                get { return _categoryIncludeAttachment; }
                set { _categoryIncludeAttachment = value; isCategoryIncludeAttachmentDefined = true; }
            }

            public bool isCategorySkipAttachmentDefined = true;
            internal string _categorySkipAttachment = "Skip Attachment";

            public string CategorySkipAttachment
            {
                get { return _categorySkipAttachment; }
                set { _categorySkipAttachment = value; isCategorySkipAttachmentDefined = true; }
            }


            internal bool isSmartConvertEnabledDefined;
            internal bool _smartConvertEnabled = true;

            public bool SmartConvertEnabled
            {
                get { return _smartConvertEnabled; }
                set { _smartConvertEnabled = value; isSmartConvertEnabledDefined = true; }
            }

            internal bool isSmartConvertFolderPathDefined;
            internal string _smartConvertFolderPath = "";

            public string SmartConvertFolderPath
            {
                get { return _smartConvertFolderPath; }
                set { _smartConvertFolderPath = value; isSmartConvertFolderPathDefined = true; }
            }

            internal bool _shouldAllowScriptErrors = false;// default to disabled
            public bool isShouldAllowScriptErrors = false;// default to disabled
            public bool ShouldAllowScriptErrors
            {
                get { return _shouldAllowScriptErrors; }
                set { _shouldAllowScriptErrors = value; isShouldAllowScriptErrors = true; }
            }
            #endregion

            #region

            public bool UseBasicMode { get; set; } //BCMC-614 Disable Track dialog if invalid user don't show dialog

            public enum SettingSourceEnum
            {
                Unknown = 0,
                Registry = 1,
                SyncConfiguration = 2
            }
            public SettingSourceEnum SettingSource { get; set; }
            public void SetupFromRegistry()
            {
                if (HasInitialized)
                    return;  // Remove duplicate rows in logging

                //Setup Taldeto file logging
                TaldetoGlobal.TaldetoLogSetup();

                //Setup Registry stuff - every user
                SettingSource = TaldetoSettings.SettingSourceEnum.Registry;

                #region Defining more fields in for HKLM Regedit
                try
                {
                    string value = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueBasicMode);
                    if (!string.IsNullOrEmpty(value))
                    {
                        UseBasicMode = (string.Equals(value, "true", StringComparison.CurrentCultureIgnoreCase))
                           || value == "1";

                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() UseBasicMode = {0}", value));
                    }
                }
                catch (Exception)
                {
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() UseBasicMode not defined ");
                }

                try
                {
                    string urlBase = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueOverrideUrl);
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() UrlBase = {0}", urlBase));
                    if (!string.IsNullOrEmpty(urlBase))
                    {
                        UrlBase = urlBase;
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() UrlBase = {0}", urlBase));
                    }
                }
                catch (Exception)
                {
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() UrlBase not defined ");
                    isUrlBaseDefined = false;
                }

                try
                {
                    string excludedDomain = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueExcludedDomains);
                    if (!string.IsNullOrEmpty(excludedDomain))
                    {
                        //Split by comma and semicolon
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Excluded domain = {0} ", excludedDomain));
                        string[] arrExcludedDomain = excludedDomain.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrExcludedDomain.Length > 0)
                        {
                            _excludedDomain.AddRange(arrExcludedDomain);
                            isExcludedDomainsListDefined = true;
                            TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Excluded domain defined ");
                        }
                    }
                }
                catch (Exception)
                {
                    isExcludedDomainsListDefined = false;
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Excluded domain not defined ");
                }

                try
                {
                    string dominoDirectoryLookup = TaldetoGlobal.ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueLookupDominoDirectory);
                    if (!string.IsNullOrEmpty(dominoDirectoryLookup))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Lookup domain server = {0} ", dominoDirectoryLookup));
                        _dominoDirectoryLookup = dominoDirectoryLookup;
                        isDominoDirectoryLookupDefined = true;
                    }
                }
                catch (Exception)
                {
                    isDominoDirectoryLookupDefined = false;
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Lookup domain server not defined");
                }

                try
                {
                    string loggingLevel = TaldetoGlobal.ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueLoggingLevel);
                    if (!string.IsNullOrEmpty(loggingLevel))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Logging level = {0} ", loggingLevel));
                        _loggingLevel = loggingLevel;
                        isLoggingLevelDefined = true;
                    }
                }
                catch (Exception)
                {
                    isLoggingLevelDefined = false;
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Logging level not defined");
                }

                try
                {
                    string useMessageId = TaldetoGlobal.ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueIncludeMessageId);
                    if (!string.IsNullOrEmpty(useMessageId))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Config add message Id = {0} ", useMessageId));
                        _configAddMessageId = (useMessageId == "true" || useMessageId == "TRUE" || useMessageId == "1");
                        isConfigAddMessageId = true;
                    }
                }
                catch (Exception)
                {
                    isConfigAddMessageId = false;
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Config add message Id not defined");
                }

                try
                {
                    string category = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategory);
                    if (!string.IsNullOrEmpty(category))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category = {0} ", category));
                        _category = category;
                        isCategoryDefined = true;
                    }
                }
                catch (Exception)
                {
                    isCategoryDefined = false;
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Category not defined ");
                }

                try
                {
                    string categoryAppointment = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategoryAppointment);
                    if (!string.IsNullOrEmpty(categoryAppointment))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category appointment = {0} ", categoryAppointment));
                        _categoryAppointment = categoryAppointment;
                        isCategoryAppointmentDefined = true;
                    }
                    else
                    {
                        DefaultValueCategoryAppointment();
                    }
                }
                catch (Exception)
                {
                    DefaultValueCategoryAppointment();
                }

                try
                {
                    string categoryMail = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategoryMail);
                    if (!string.IsNullOrEmpty(categoryMail))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category mail = {0} ", categoryMail));
                        _categoryMail = categoryMail;
                        isCategoryMailDefined = true;
                    }
                    else
                    {
                        DefaultValueCategoryMail();
                    }
                }
                catch (Exception)
                {
                    DefaultValueCategoryMail();
                }
                try
                {
                    string categoryContact = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategoryContact);
                    if (!string.IsNullOrEmpty(categoryContact))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category contact = {0} ", categoryContact));
                        _categoryContact = categoryContact;
                        isCategoryContactDefined = true;
                    }
                    else
                    {
                        DefaultValueCategoryContact();
                    }
                }
                catch (Exception)
                {
                    DefaultValueCategoryContact();
                }

                try
                {
                    string categoryTask = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategoryTask);
                    if (!string.IsNullOrEmpty(categoryTask))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category task = {0} ", categoryTask));
                        _categoryTask = categoryTask;
                        isCategoryTaskDefined = true;
                    }
                    else
                    {
                        DefaultValueCategoryTask();
                    }
                }
                catch (Exception)
                {
                    DefaultValueCategoryTask();
                }
                #region ShouldAllowScriptErrors
                try
                {
                    string shouldAllowScriptErrors =
                        ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueAllowScriptErrors);
                    if (!string.IsNullOrEmpty(shouldAllowScriptErrors))
                    {
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() ShouldAllowScriptErrors task = {0} ",
                            shouldAllowScriptErrors));
                        bool foundBoolean;
                        _shouldAllowScriptErrors = bool.TryParse(shouldAllowScriptErrors, out foundBoolean) && foundBoolean;
                        isShouldAllowScriptErrors = true;
                    }
                }
                catch (Exception)
                {
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() ShouldAllowScriptErrors not defined ");
                }
                #endregion
                try
                {
                    string categoryAttachment = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategoryIncludeAttachment);
                    if (!string.IsNullOrEmpty(categoryAttachment))
                    {
                        _categoryIncludeAttachment = categoryAttachment;
                        isCategoryIncludeAttachmentDefined = true;
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category attachment = {0} ", _categoryIncludeAttachment));
                    }
                }
                catch (Exception)
                {
                    isCategoryIncludeAttachmentDefined = true;
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category attachment = {0} ", _categoryIncludeAttachment));
                }

                try
                {
                    string categoryAttachment = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueCategorySkipAttachment);
                    if (!string.IsNullOrEmpty(categoryAttachment))
                    {
                        _categorySkipAttachment = categoryAttachment;
                        isCategorySkipAttachmentDefined = true;
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category attachment = {0} ", _categorySkipAttachment));
                    }
                }
                catch (Exception)
                {
                    isCategorySkipAttachmentDefined = true;
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category attachment = {0} ", _categorySkipAttachment));
                }

                try
                {
                    string folderSmartConvertPath = ReadRegistry(_TortadorInstallRootRegKeyName, _TortadorInstallRootRegValueFolderSmartConvertPath);
                    if (!string.IsNullOrEmpty(folderSmartConvertPath))
                    {
                        SmartConvertFolderPath = folderSmartConvertPath;
                        TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() Category attachment = {0} ", _smartConvertFolderPath));
                    }
                }
                catch (Exception)
                {
                    isSmartConvertFolderPathDefined = false;
                    TaldetoGlobal.LogMessage("TaldetoGlobal.SetupFromRegistry() Smart email convertor not defined ");
                }
                #endregion
                HasInitialized = true;
            }

            private void DefaultValueCategoryAppointment()
            {
                if (isCategoryDefined && !isCategoryAppointmentDefined)
                {
                    _categoryAppointment = _category;
                    isCategoryAppointmentDefined = true;
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() default appointment category = {0} ", _category));
                }
            }
            private void DefaultValueCategoryContact()
            {
                if (isCategoryDefined && !isCategoryContactDefined)
                {
                    _categoryContact = _category;
                    isCategoryContactDefined = true;
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() default contact category = {0} ", _category));
                }
            }
            private void DefaultValueCategoryMail()
            {
                if (isCategoryDefined && !isCategoryMailDefined)
                {
                    _categoryMail = _category;
                    isCategoryMailDefined = true;
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() default mail category = {0} ", _category));
                }
            }
            private void DefaultValueCategoryTask()
            {
                if (isCategoryDefined && !isCategoryTaskDefined)
                {
                    _categoryTask = _category;
                    isCategoryTaskDefined = true;
                    TaldetoGlobal.LogMessage(string.Format("TaldetoGlobal.SetupFromRegistry() default task category = {0} ", _category));
                }
            }

            #endregion
        }

        public static List<KeyValuePair<string, string>> lstOfSetGetState = new List<KeyValuePair<string, string>>();
        public static List<KeyValuePair<string, Dictionary<string, string>>> lstTaldetoConfiguration = new List<KeyValuePair<string, Dictionary<string, string>>>();
        #endregion

        #region MS Outlook Helper
        private static volatile System.Collections.Generic.List<object> _lstBrowserObject;  //is an object hold reference to belong to the app, othherwise get out of scope
        #endregion

        public static string GetCurrentUserEmailAddress()
        {
            if (_currentUserEmailAddress != null)
                return _currentUserEmailAddress;

            var session = App.Session;
            if (session == null)
                return null;
            var recipient = App.Session.CurrentUser;
            if (recipient == null)
                return null;
            var currentUser = recipient.AddressEntry.GetExchangeUser();
            if (currentUser == null)
                return null;
            _currentUserEmailAddress = currentUser.PrimarySmtpAddress;
            return _currentUserEmailAddress;
        }
    }
}

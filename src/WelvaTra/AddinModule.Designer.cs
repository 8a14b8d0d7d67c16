namespace WelvaTra
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using AddinExpress.MSO;
    using AddinExpress.OL;
    using Tortador.Taldeto.OutlookDesktop;

    [ProgId("WelvaTra.AddinModule"), Guid("8B3E7873-6097-48C8-9071-E49A8779395C")]
    public class AddinModule : ADXAddinModule
    {
        private IContainer components;
        
        public static Microsoft.Office.Interop.Outlook._Application OutlookApplication { get; private set; }
        
        public AddinModule()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeComponent();
        }
        
        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }


        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }
        
        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }
        
        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;        
        public AddinExpress.OL.ADXOlFormsCollectionItem adxOlFormsCollectionItem1;        
        public AddinExpress.OL.ADXOlFormsManager adxOlFormsManager1;        
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton1;        
        private AddinExpress.OL.ADXOlFormsCollectionItem adxOlFormsCollectionItem3;        
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton2;        
        private System.Windows.Forms.ImageList iconImageList;        
        private System.Windows.Forms.ImageList imageListSmall;        
        private AddinExpress.MSO.ADXContextMenu TaldetoButtonPopUp;        
        private AddinExpress.MSO.ADXBackstageView adxBackstageView;        
        private AddinExpress.MSO.ADXBackstageFastCommandButton adxBackstageButtonSettings;
        // hosting properties

        public static AddinModule CurrentInstance
        {
            get
            {
                return (ADXAddinModule.CurrentInstance as AddinModule);
            }
        }

        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            get
            {
                return (this.HostApplication as Microsoft.Office.Interop.Outlook._Application);
            }
        }

        private void adxOlFormsManager1_ADXNewInspector(object inspectorObj)
        {
        }

        void Logger(string classname, string methodname, string format, params object[] args)
        {
            TaldetoGlobal.logger.InfoFormat("[{0}.{1}] {2}", classname, methodname, string.Format(format, args));
        }

        void ErrorLogger(string classname, string methodname, string message, Exception exception)
        {
            TaldetoGlobal.logger.Error(string.Format("[{0}.{1}] {2}", classname, methodname, message), exception);
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            Tortador.Library.Utility.Assemblies.Logger = Logger;
            Tortador.Library.Utility.Assemblies.LoggerError = ErrorLogger;

            Tortador.Library.Utility.Reflection.Logger = Logger;
            Tortador.Library.Utility.Reflection.LoggerError = ErrorLogger;

            Tortador.Library.Utility.OsVersionDetection.Logger = Logger;
            Tortador.Library.Utility.OsVersionDetection.LoggerError = ErrorLogger;

            Tortador.Logging.LogFilesManager.Logger = Logger;
            Tortador.Logging.LogFilesManager.LoggerError = ErrorLogger;

            adxOlFormsCollectionItem1.Enabled = true;
            this.ActivateUiBasedOnOptions();

            try
            {
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += BackgroundLoadGlobalOptions;
                worker.RunWorkerAsync();
            }
            catch
            {
            }
        }
        private void BackgroundLoadGlobalOptions(object o, System.ComponentModel.DoWorkEventArgs args)
        {
            try
            {
                TaldetoGlobal.TaldetoGlobalInit();
            }
            catch
            {
            }
        }

        private void ActivateUiBasedOnOptions()
        {            
            try
            {
                adxOlFormsCollectionItem1.Enabled = !TaldetoGlobal.Settings.UseBasicMode;

                adxOlFormsCollectionItem3.CloseButton = true;
				adxOlFormsCollectionItem3.Enabled = false;
            }
            catch
            {
            }
        }

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            AddinModule.OutlookApplication = AddinModule.CurrentInstance.OutlookApp;
        }

        private void adxOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
        {
        }

        private void adxOutlookEvents_InspectorActivate(object sender, object inspector, string folderName)
        {
        }

        private void ribbonEmailTrack_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                var inspector = control.Context as Microsoft.Office.Interop.Outlook.Inspector;
                if (inspector != null && inspector.CurrentItem != null)
                {
                    var item = inspector.CurrentItem;

                    if (!WindowInstanceData.IsItemSupported(item))
                    {
                        System.Windows.Forms.MessageBox.Show("WelvaTra 'Track in CRM' is unavailable for this type of message.", 
                                                             "WelvaTra - Warning", 
                                                             System.Windows.Forms.MessageBoxButtons.OK, 
                                                             System.Windows.Forms.MessageBoxIcon.Information);
                        return;
                    }
                    
                    using var instanceData = WindowInstanceData.Factory(item);

                    // Check that name/category is defined
                    bool isNameOrCategoryMissing = true;   // Assume the worse
                    
                    switch (instanceData.CurrentObjectTypeName)
                    {
                        case "contact":
                            if (!string.IsNullOrEmpty(TaldetoGlobal.Settings.CategoryContact))
                                isNameOrCategoryMissing = false;
                            break;
                        case "appointment":
                            if (!string.IsNullOrEmpty(TaldetoGlobal.Settings.CategoryAppointment))
                                isNameOrCategoryMissing = false;
                            break;
                        case "task":
                            if (!string.IsNullOrEmpty(TaldetoGlobal.Settings.CategoryTask))
                                isNameOrCategoryMissing = false;
                            break;
                        case "email":
                            if (TaldetoGlobal.Settings.SmartConvertEnabled && !string.IsNullOrEmpty(TaldetoGlobal.Settings.SmartConvertFolderPath))
                            {
                               isNameOrCategoryMissing = false;
                            }
                            break;
                    }
                    if (isNameOrCategoryMissing)    
                    {
                        TaldetoGlobal.TaldetoGlobalInit();
                        // Check again that name/category is defined
                        switch (instanceData.CurrentObjectTypeName)
                        {
                            case "contact":
                                if (!string.IsNullOrEmpty(TaldetoGlobal.Settings.CategoryContact))
                                    isNameOrCategoryMissing = false;
                                break;
                            case "appointment":
                                if (!string.IsNullOrEmpty(TaldetoGlobal.Settings.CategoryAppointment))
                                    isNameOrCategoryMissing = false;
                                break;
                            case "task":
                                if (!string.IsNullOrEmpty(TaldetoGlobal.Settings.CategoryTask))
                                    isNameOrCategoryMissing = false;
                                break;
                            case "email":
                                if (TaldetoGlobal.Settings.SmartConvertEnabled && !string.IsNullOrEmpty(TaldetoGlobal.Settings.SmartConvertFolderPath))
                                {
                                    isNameOrCategoryMissing = false;
                                }
                                break;
                        }
                        if (isNameOrCategoryMissing)
                        {
                            TaldetoGlobal.DisplayMissingCategory(false);
                            return;
                        }
                    }
                    TaldetoGlobal.TrackItem(instanceData, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                TaldetoGlobal.logger.Error(ex);
                return;
            }
            
            if (!TaldetoGlobal.isRequiredCategoryDefined())
            {
                TaldetoGlobal.TaldetoGlobalInit();
                if (!TaldetoGlobal.isRequiredCategoryDefined())
                {
                    TaldetoGlobal.DisplayMissingCategory(false);
                    return;
                }
            }
            TaldetoGlobal.OnItemSelected();
        }

        private void ribbonEmailComposeAndTrack_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (!TaldetoGlobal.Settings.SmartConvertEnabled || string.IsNullOrEmpty(TaldetoGlobal.Settings.SmartConvertFolderPath))
            {
                TaldetoGlobal.TaldetoGlobalInit();
            }
            if (!TaldetoGlobal.Settings.SmartConvertEnabled || string.IsNullOrEmpty(TaldetoGlobal.Settings.SmartConvertFolderPath))
            {
                TaldetoGlobal.DisplayMissingCategory(false);
                return;
            }

            try
            {
                var inspector = control.Context as Microsoft.Office.Interop.Outlook.Inspector;
                if (inspector != null && inspector.CurrentItem != null)
                {
                    var item = inspector.CurrentItem;

                    if (!WindowInstanceData.IsItemSupported(item))
                    {
                        return;
                    }

                    using (var instanceData = WindowInstanceData.Factory(item))
                    {
                        var shouldTrackOnSend = instanceData.ItemProperties.Get().Add("Taldeto.ShouldTrackOnSend",
                                                                                      Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText,
                                                                                      System.Reflection.Missing.Value,
                                                                                      System.Reflection.Missing.Value);
                        shouldTrackOnSend.Value = bool.TrueString;
                    }

                    OutlookItemWrapper.Send(item);
                    return;
                }
            }
            catch (Exception ex)
            {
                TaldetoGlobal.logger.Error(ex);
                return;
            }
            
            TaldetoGlobal.OnItemSelected();
        }

        private void adxOutlookEvents_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            if ( !WindowInstanceData.IsItemSupported(e.Item ))  
            {
                return;
            }

            try
            {
                if (!TaldetoGlobal.Settings.SmartConvertEnabled || string.IsNullOrEmpty(TaldetoGlobal.Settings.SmartConvertFolderPath))
                {
                    return;
                }

                using (var instanceData = WindowInstanceData.Factory(e.Item))
                {
                    Microsoft.Office.Interop.Outlook.ItemProperty shouldTrackOnSend = null;
                    try
                    {
                        shouldTrackOnSend = instanceData.ItemProperties.Get()["Taldeto.ShouldTrackOnSend"];
                    }
                    catch (Exception ex)
                    {
                        TaldetoGlobal.logger.Error(ex);
                        return;
                    }

                    if (shouldTrackOnSend == null || !(shouldTrackOnSend.Value is string) || (string)shouldTrackOnSend.Value != bool.TrueString)
                    {
                        return;
                    }

                    var result = TaldetoGlobal.TrackItem(instanceData, true);
                    shouldTrackOnSend.Value = bool.FalseString;
                    
                    e.Cancel = !result;
                }
            }
            catch (Exception ex)
            {
                TaldetoGlobal.logger.Error(ex);
                e.Cancel = true;
            }
        }



        private void adxOutlookEvents_ExplorerFolderSwitch(object sender, object explorer)
        {
        }

        private void adxOutlookEvents_ExplorerBeforeViewSwitch(object sender, ADXOlExplorerBeforeViewSwitchEventArgs e)
        {
        }

        private void ribbonEmailSyncNow_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            TaldetoGlobal.LogMessage("Clicked SyncNow ");
        }

        private void ribbonEmailSettings_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Tortador.Taldeto.OutlookDesktop.Forms.formDialog frm = new Tortador.Taldeto.OutlookDesktop.Forms.formDialog())
				frm.ShowDialog();
        }

        private void ribbonEmailHistory_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            TaldetoGlobal.LogMessage("Clicked History ");
        }

        private void PopupTrack_Click(object sender)
        {
            if (!TaldetoGlobal.isRequiredCategoryDefined())
            {
                TaldetoGlobal.TaldetoGlobalInit();
            }
            if (TaldetoGlobal.isRequiredCategoryDefined())
            {
                TaldetoGlobal.OnItemSelected();
            }
            else
            {
                TaldetoGlobal.DisplayMissingCategory(false);
            }
        }

        private void DisableButton(object sender)
        {
            var button = sender as ADXRibbonButton;
            if (button != null) button.Enabled = false;

            var barButton = sender as ADXCommandBarButton;
            if (barButton != null) barButton.Enabled = false;
        }

        private void adxBackstageButtonSettings_OnClick(object sender, IRibbonControl control)
        {
            try
            {
                using (Tortador.Taldeto.OutlookDesktop.Forms.formAbout frm = new Tortador.Taldeto.OutlookDesktop.Forms.formAbout())
                    frm.ShowDialog();

                this.ActivateUiBasedOnOptions();
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxOlFormsManager1 = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.adxOlFormsCollectionItem1 = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOlFormsCollectionItem3 = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.iconImageList = new System.Windows.Forms.ImageList(this.components);
            this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
            this.TaldetoButtonPopUp = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.adxBackstageView = new AddinExpress.MSO.ADXBackstageView(this.components);
            this.adxBackstageButtonSettings = new AddinExpress.MSO.ADXBackstageFastCommandButton(this.components);
            // 
            // adxOlFormsManager1
            // 
            this.adxOlFormsManager1.Items.Add(this.adxOlFormsCollectionItem1);
            this.adxOlFormsManager1.Items.Add(this.adxOlFormsCollectionItem3);
            this.adxOlFormsManager1.ADXNewInspector += new AddinExpress.OL.ADXOlFormsManager.NewInspector_EventHandler(this.adxOlFormsManager1_ADXNewInspector);
            this.adxOlFormsManager1.SetOwner(this);
            // 
            // adxOlFormsCollectionItem1
            // 
            this.adxOlFormsCollectionItem1.AlwaysShowHeader = true;
            this.adxOlFormsCollectionItem1.Cached = AddinExpress.OL.ADXOlCachingStrategy.OneInstanceForAllFolders;
            this.adxOlFormsCollectionItem1.Enabled = false;
            this.adxOlFormsCollectionItem1.ExplorerAllowedDropRegions = AddinExpress.OL.ADXOlExplorerAllowedDropRegions.FolderView
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.WebViewPane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.RightSubpane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.LeftSubpane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.TopSubpane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.BottomSubpane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.ReadingPane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.RightReadingPane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.BottomReadingPane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.NavigationPane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.BottomNavigationPane
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.TodoBar
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.BottomTodoBar
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.DockRight
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.DockLeft
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.DockTop
                | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.DockBottom;
            this.adxOlFormsCollectionItem1.ExplorerItemTypes = AddinExpress.OL.ADXOlExplorerItemTypes.olMailItem | AddinExpress.OL.ADXOlExplorerItemTypes.olAppointmentItem;
            this.adxOlFormsCollectionItem1.ExplorerLayout = AddinExpress.OL.ADXOlExplorerLayout.DockRight;
            this.adxOlFormsCollectionItem1.FolderName = "*";
            this.adxOlFormsCollectionItem1.FormClassName = "WelvaTra.ADXOlForm1";
            this.adxOlFormsCollectionItem1.IsDragDropAllowed = true;
            this.adxOlFormsCollectionItem1.IsHiddenStateAllowed = false;
            this.adxOlFormsCollectionItem1.UseOfficeThemeForBackground = true;
            // 
            // adxOlFormsCollectionItem3
            // 
            this.adxOlFormsCollectionItem3.FormClassName = "Tortador.Taldeto.OutlookDesktop.Forms.formSidebarContacts";
            this.adxOlFormsCollectionItem3.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.olAppointmentItem
                | AddinExpress.OL.ADXOlInspectorItemTypes.olContactItem
                | AddinExpress.OL.ADXOlInspectorItemTypes.olMeetingItem;
            this.adxOlFormsCollectionItem3.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.BottomSubpane;
            this.adxOlFormsCollectionItem3.UseOfficeThemeForBackground = true;
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.HandleEvents = new AddinExpress.MSO.ADXOutlookAppEvents.HandledOutlookEvents(false, false);
            this.adxOutlookEvents.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookEvents_ItemSend);
            this.adxOutlookEvents.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorActivate);
            this.adxOutlookEvents.ExplorerFolderSwitch += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerFolderSwitch);
            this.adxOutlookEvents.ExplorerBeforeViewSwitch += new AddinExpress.MSO.ADXOlExplorerBeforeViewSwitch_EventHandler(this.adxOutlookEvents_ExplorerBeforeViewSwitch);
            this.adxOutlookEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerSelectionChange);
            // 
            // adxRibbonButton1
            // 
            this.adxRibbonButton1.Caption = "Track in CRM";
            this.adxRibbonButton1.Id = "adxRibbonButton_969570c6a0cf45cd9a36eb4c74ddd326";
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRibbonButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRibbonButton1.ToggleButton = true;
            this.adxRibbonButton1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ribbonEmailTrack_OnClick);
            // 
            // adxRibbonButton2
            // 
            this.adxRibbonButton2.Caption = "Track in CRM";
            this.adxRibbonButton2.Id = "adxRibbonButton_6d12d173ffdb4d0ba3073005c226b7b8";
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton2.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRibbonButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRibbonButton2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ribbonEmailComposeAndTrack_OnClick);
            // 
            // iconImageList
            // 
            this.iconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconImageList.ImageStream")));
            this.iconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconImageList.Images.SetKeyName(0, "App.ico");
            // 
            // imageListSmall
            // 
            this.imageListSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall.ImageStream")));
            this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListSmall.Images.SetKeyName(0, "arrow_refresh.png");
            this.imageListSmall.Images.SetKeyName(1, "cog.png");
            this.imageListSmall.Images.SetKeyName(2, "magnifier.png");
            this.imageListSmall.Images.SetKeyName(3, "App.gif");
            // 
            // TaldetoButtonPopUp
            // 
            this.TaldetoButtonPopUp.CommandBarName = "Context Menu";
            this.TaldetoButtonPopUp.CommandBarTag = "a556cd65-1c5a-4660-b925-cd2db6054810";
            this.TaldetoButtonPopUp.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.TaldetoButtonPopUp.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.TaldetoButtonPopUp.Temporary = true;
            this.TaldetoButtonPopUp.UpdateCounter = 15;
            // 
            // adxBackstageView
            // 
            this.adxBackstageView.Controls.Add(this.adxBackstageButtonSettings);
            this.adxBackstageView.Id = "adxBackstageView_c25bb48159ba4de0882240f35267abb0";
            this.adxBackstageView.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // adxBackstageButtonSettings
            // 
            this.adxBackstageButtonSettings.Caption = "About DaldeTia";
            this.adxBackstageButtonSettings.Id = "adxBackstageFastCommandButton_2e037856f49e4ab385805e04cca0bc5a";
            this.adxBackstageButtonSettings.Image = 1;
            this.adxBackstageButtonSettings.ImageList = this.imageListSmall;
            this.adxBackstageButtonSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageButtonSettings.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxBackstageButtonSettings.OnClick += new AddinExpress.MSO.ADXRibbonOnClick_EventHandler(this.adxBackstageButtonSettings_OnClick);
            // 
            // AddinModule
            // 
            this.AddinName = "WelvaTra";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
        }

        public ADXRibbonOnAction_EventHandler ribbonEmailButtonTrack_OnClick
        {
            get;
            set;
        }

    }
}

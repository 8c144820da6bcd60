namespace SelteTra
{
    using SelteTra.Properties;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using AddinExpress.MSO;
    using AddinExpress.XL;

    using System.ComponentModel;

    public partial class AddinModule : ADXAddinModule
	{
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ribbonTabGRC = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonGroupFile = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonSave = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonSaveAs = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonPrint = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonPreview = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupEdit = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonUndo = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonRedo = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonOutline = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupWorkMode = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonSelect = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupReport = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonFilter = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonMenuStatus = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonButtonGlobalReport = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu3 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonButtonLocalReport = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonLaunchApp = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonReports = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.ribbonMenuReports = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonButtonExport = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonImport = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupHeight = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonRowAutoFit = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupEditAndDisplay = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonCopySelected = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.ribbonMenuAddItems = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonMenuAddBelow = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonMenuAddAbove = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonDeleteSelected = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonToggleColumn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupClipboard = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonGroupFont = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonGroupProofing = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonGroupInfo = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonShowLinks = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonAddLink = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupAbout = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonAbout = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonCheckUpdates = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonButtonCheckRevisions = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonCheckAddinVersion = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonTabInsert = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup5 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonSplitButton1 = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu1 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSplitButton2 = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu2 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonGroup2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonGroup3 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonGroup4 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonTabFormulas = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonTabData = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonTabReview = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonTabDeveloper = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonTabHelp = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxExcelAppEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            this.ribbonTabFile = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.cellContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.addNewValidationButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.xlTaskPanesManager = new AddinExpress.XL.ADXExcelTaskPanesManager(this.components);
            this.xlTaskPanesCollectionItem1 = new AddinExpress.XL.ADXExcelTaskPanesCollectionItem(this.components);
            this.ribbonTabVRA = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonGroupFile2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonSave2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonSaveAs2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonPrint2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonPrintPreview2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupEdit2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonUndo2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonRedo2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupEditAndDisplay2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbontButtonAddCategory = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu4 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonButtonAddCategoryAbove = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonAddCategoryBelow = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonAddCategoryItem = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu5 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.ribbonButtonAddCategoryItemAbove = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.RibbonButtonAddCategoryItemBelow = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonButtonDeleteCategory = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ribbonGroupClipboard2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonGroupFont2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonGroupProofing2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonGroupAbout2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ribbonButtonAbout2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // 
            // ribbonTabGRC
            //             
            this.ribbonTabGRC.Caption = "Assessment";
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupFile);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupEdit);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupWorkMode);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupReport);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupHeight);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupEditAndDisplay);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupClipboard);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupFont);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupProofing);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupInfo);
            this.ribbonTabGRC.Controls.Add(this.ribbonGroupAbout);
            this.ribbonTabGRC.Id = "adxRibbonTab_777d247befe04ed1903bbdbdeee1b95c";
            this.ribbonTabGRC.InsertBeforeIdMso = "TabHome";
            this.ribbonTabGRC.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabGRC.Visible = false;
            this.ribbonTabGRC.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabGRCPropertyChanging);
            // 
            // ribbonGroupFile       
            // 
            this.ribbonGroupFile.Caption = "File";
            this.ribbonGroupFile.Controls.Add(this.ribbonButtonSave);
            this.ribbonGroupFile.Controls.Add(this.ribbonButtonSaveAs);
            this.ribbonGroupFile.Controls.Add(this.ribbonButtonPrint);
            this.ribbonGroupFile.Controls.Add(this.ribbonButtonPreview);
            this.ribbonGroupFile.Id = "adxRibbonGroup_b583bd7763294abf9df94fc1a54e877b";
            this.ribbonGroupFile.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupFile.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonSave   
            // 
            this.ribbonButtonSave.Caption = "Save";
            this.ribbonButtonSave.Glyph = global::SelteTra.Properties.Images.save;
            this.ribbonButtonSave.Id = "adxRibbonButton_0240ad63cd2c409aacb8a8f4405cfed4";
            this.ribbonButtonSave.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonSave.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonSave.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonSaveClick);
            // 
            // ribbonButtonSaveAs   
            // 
            this.ribbonButtonSaveAs.Caption = "Save As";
            this.ribbonButtonSaveAs.Glyph = global::SelteTra.Properties.Images.save_as;
            this.ribbonButtonSaveAs.Id = "adxRibbonButton_1730093206574a1fa8a36e96214b038f";
            this.ribbonButtonSaveAs.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonSaveAs.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonSaveAs.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonSaveAsClick);
            // 
            // ribbonButtonPrint   
            // 
            this.ribbonButtonPrint.Caption = "Print";
            this.ribbonButtonPrint.Glyph = global::SelteTra.Properties.Images.print;
            this.ribbonButtonPrint.Id = "adxRibbonButton_8cdc51b2051440bdb386e5b88252b038";
            this.ribbonButtonPrint.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonPrint.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonPrint.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonPrintClick);
            // 
            // ribbonButtonPreview   
            // 
            this.ribbonButtonPreview.Caption = "Print Preview";
            this.ribbonButtonPreview.Glyph = global::SelteTra.Properties.Images.print_preview;
            this.ribbonButtonPreview.Id = "adxRibbonButton_27cef839c28849de81be3414d76ef869";
            this.ribbonButtonPreview.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonPreview.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonPreview.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonPreview.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonPreviewClick);
            // 
            // ribbonGroupEdit      
            // 
            this.ribbonGroupEdit.Caption = "Edit";
            this.ribbonGroupEdit.Controls.Add(this.ribbonButtonUndo);
            this.ribbonGroupEdit.Controls.Add(this.ribbonButtonRedo);
            this.ribbonGroupEdit.Controls.Add(this.ribbonButtonOutline);
            this.ribbonGroupEdit.Id = "adxRibbonGroup_7d8f912362fe402eaef2814a4549ccdf";
            this.ribbonGroupEdit.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupEdit.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonUndo    
            // 
            this.ribbonButtonUndo.Caption = "Undo";
            this.ribbonButtonUndo.Glyph = global::SelteTra.Properties.Images.undo;
            this.ribbonButtonUndo.Id = "adxRibbonButton_c75b5a76175f4ad894ff80ecccdcc4ed";
            this.ribbonButtonUndo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonUndo.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonUndo.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonUndoClick);
            // 
            // ribbonButtonRedo    
            // 
            this.ribbonButtonRedo.Caption = "Redo";
            this.ribbonButtonRedo.Glyph = global::SelteTra.Properties.Images.redo;
            this.ribbonButtonRedo.Id = "adxRibbonButton_c14e4ac6194f4103b63e878056f3c92c";
            this.ribbonButtonRedo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonRedo.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonRedo.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonRedoClick);
            // 
            // ribbonButtonOutline
            // 
            this.ribbonButtonOutline.Caption = "Outline";
            this.ribbonButtonOutline.Glyph = global::SelteTra.Properties.Images.group;
            this.ribbonButtonOutline.Id = "adxRibbonButton_4b89e64b26824f10995d31f51c023f9e";
            this.ribbonButtonOutline.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonOutline.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonOutline.ToggleButton = true;
            this.ribbonButtonOutline.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonOutlineClick);
            // 
            // ribbonGroupWorkMode
            // 
            this.ribbonGroupWorkMode.Caption = "View";
            this.ribbonGroupWorkMode.Controls.Add(this.ribbonButtonSelect);
            this.ribbonGroupWorkMode.Id = "adxRibbonGroup_9b9aa2d49dac4101a611bbdc6e0892fd";
            this.ribbonGroupWorkMode.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupWorkMode.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonSelect  
            // 
            this.ribbonButtonSelect.Caption = "Work Mode";
            this.ribbonButtonSelect.Glyph = global::SelteTra.Properties.Images.work_mode_new;
            this.ribbonButtonSelect.Id = "adxRibbonButton_70606d1f99b542749d447c3cc360dcf0";
            this.ribbonButtonSelect.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonSelect.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonSelect.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonSelect.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonSelectClick);
            // 
            // ribbonGroupReport
            // 
            this.ribbonGroupReport.Caption = "Report";
            this.ribbonGroupReport.Controls.Add(this.ribbonButtonFilter);
            this.ribbonGroupReport.Controls.Add(this.ribbonMenuStatus);
            this.ribbonGroupReport.Controls.Add(this.ribbonButtonGlobalReport);
            this.ribbonGroupReport.Controls.Add(this.ribbonButtonReports);
            this.ribbonGroupReport.Id = "adxRibbonGroup_45a2ffada31b47128efea310f22ed7ed";
            this.ribbonGroupReport.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupReport.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonFilter
            // 
            this.ribbonButtonFilter.Caption = "Filter";
            this.ribbonButtonFilter.Glyph = global::SelteTra.Properties.Images.filter_new;
            this.ribbonButtonFilter.Id = "adxRibbonButton_7ddc72d23e714b5aac76782ecc5aafe3";
            this.ribbonButtonFilter.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonFilter.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonFilter.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonFilter.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonFilterClick);
            // 
            // ribbonMenuStatus
            // 
            this.ribbonMenuStatus.Caption = "Status";
            this.ribbonMenuStatus.Dynamic = true;
            this.ribbonMenuStatus.Glyph = global::SelteTra.Properties.Images.status;
            this.ribbonMenuStatus.Id = "adxRibbonMenu_9aa44b4959034ecdaeccaffffee655e5";
            this.ribbonMenuStatus.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonMenuStatus.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonMenuStatus.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonMenuStatus.OnCreate += new AddinExpress.MSO.ADXRibbonCreateMenu_EventHandler(this.OnRibbonMenuStatusCreate);
            // 
            // ribbonButtonGlobalReport
            // 
            this.ribbonButtonGlobalReport.Caption = "Global";
            this.ribbonButtonGlobalReport.Controls.Add(this.adxRibbonMenu3);
            this.ribbonButtonGlobalReport.Glyph = global::SelteTra.Properties.Images.global;
            this.ribbonButtonGlobalReport.Id = "adxRibbonButton_a5b9c45efde24a618451a033cb1fcc7d";
            this.ribbonButtonGlobalReport.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonGlobalReport.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonGlobalReport.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonGlobalReport.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonGlobalReportClick);
            // 
            // adxRibbonMenu3
            // 
            this.adxRibbonMenu3.Caption = "adxRibbonMenu3";
            this.adxRibbonMenu3.Controls.Add(this.ribbonButtonLocalReport);
            this.adxRibbonMenu3.Controls.Add(this.ribbonButtonLaunchApp);
            this.adxRibbonMenu3.Id = "adxRibbonMenu_7982e15c96d746ceabb03c2c2e1053b3";
            this.adxRibbonMenu3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu3.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonMenu3.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            // 
            // ribbonButtonLocalReport
            // 
            this.ribbonButtonLocalReport.Caption = "Save";
            this.ribbonButtonLocalReport.Id = "adxRibbonButton_4aa53e22f6e5446c9c741a0d39d23309";
            this.ribbonButtonLocalReport.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonLocalReport.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonLocalReport.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonGlobalReportClick);
            // 
            // ribbonButtonLaunchApp
            // 
            this.ribbonButtonLaunchApp.Caption = "Launch";
            this.ribbonButtonLaunchApp.Id = "adxRibbonButton_609d98a4b91341b9bc6472e9fb1bc207";
            this.ribbonButtonLaunchApp.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonLaunchApp.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonLaunchApp.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonLaunchAppClick);
            // 
            // ribbonButtonReports
            // 
            this.ribbonButtonReports.Caption = "Reports";
            this.ribbonButtonReports.Controls.Add(this.ribbonMenuReports);
            this.ribbonButtonReports.Glyph = global::SelteTra.Properties.Images.import_reports;
            this.ribbonButtonReports.Id = "adxRibbonSplitButton_b4a816167cf342b3951f290645a82274";
            this.ribbonButtonReports.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonReports.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonReports.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonReports.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonExportClick);
            // 
            // ribbonMenuReports
            // 
            this.ribbonMenuReports.Caption = "Menu";
            this.ribbonMenuReports.Controls.Add(this.ribbonButtonExport);
            this.ribbonMenuReports.Controls.Add(this.ribbonButtonImport);
            this.ribbonMenuReports.Id = "adxRibbonMenu_ef2c0fb3615f4667b0227b2002063296";
            this.ribbonMenuReports.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonMenuReports.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonMenuReports.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            // 
            // ribbonButtonExport
            // 
            this.ribbonButtonExport.Caption = "Export (current view)";
            this.ribbonButtonExport.Id = "adxRibbonButton_01b9b15ac15e42fbabec24047e0bd09b";
            this.ribbonButtonExport.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonExport.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonExport.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonExportClick);
            // 
            // ribbonButtonImport
            // 
            this.ribbonButtonImport.Caption = "Import (for development use only)";
            this.ribbonButtonImport.Enabled = false;
            this.ribbonButtonImport.Id = "adxRibbonButton_d32143ab3b8f4febbbbfa663ba8c9ea0";
            this.ribbonButtonImport.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonImport.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonImport.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonImportClick);
            // 
            // ribbonGroupHeight
            // 
            this.ribbonGroupHeight.Caption = "Auto Fit";
            this.ribbonGroupHeight.Controls.Add(this.ribbonButtonRowAutoFit);
            this.ribbonGroupHeight.Id = "adxRibbonGroup_807124de0eb44787a2240b30b18d051a";
            this.ribbonGroupHeight.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupHeight.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonRowAutoFit
            // 
            this.ribbonButtonRowAutoFit.Caption = "Row Height";
            this.ribbonButtonRowAutoFit.Glyph = global::SelteTra.Properties.Images.cell_height;
            this.ribbonButtonRowAutoFit.Id = "adxRibbonButton_012b59a8a38c48199ffbd52f94cd7d54";
            this.ribbonButtonRowAutoFit.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonRowAutoFit.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonRowAutoFit.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonRowAutoFit.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAutoFitClick);
            // 
            // ribbonGroupEditAndDisplay
            // 
            this.ribbonGroupEditAndDisplay.Caption = "Edit and Display";
            this.ribbonGroupEditAndDisplay.Controls.Add(this.ribbonButtonCopySelected);
            this.ribbonGroupEditAndDisplay.Controls.Add(this.ribbonButtonDeleteSelected);
            this.ribbonGroupEditAndDisplay.Controls.Add(this.ribbonButtonToggleColumn);
            this.ribbonGroupEditAndDisplay.Id = "adxRibbonGroup_5d519114a88c45648677dc1224278fab";
            this.ribbonGroupEditAndDisplay.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupEditAndDisplay.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonCopySelected
            // 
            this.ribbonButtonCopySelected.Caption = "Add Item(s)";
            this.ribbonButtonCopySelected.Controls.Add(this.ribbonMenuAddItems);
            this.ribbonButtonCopySelected.Glyph = global::SelteTra.Properties.Images.copy_selected_rows;
            this.ribbonButtonCopySelected.Id = "adxRibbonSplitButton_944496b5a3414768bbb9a1fe1dd4f823";
            this.ribbonButtonCopySelected.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonCopySelected.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonCopySelected.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddItemsClick);
            // 
            // ribbonMenuAddItems
            // 
            this.ribbonMenuAddItems.Caption = "addItems";
            this.ribbonMenuAddItems.Controls.Add(this.ribbonMenuAddBelow);
            this.ribbonMenuAddItems.Controls.Add(this.ribbonMenuAddAbove);
            this.ribbonMenuAddItems.Id = "adxRibbonMenu_b02b3f324f6c4e04ae8927c091232302";
            this.ribbonMenuAddItems.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonMenuAddItems.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonMenuAddBelow
            // 
            this.ribbonMenuAddBelow.Caption = "Below";
            this.ribbonMenuAddBelow.Id = "adxRibbonButton_25897b699fc246a2a6b65b01fbcbf005";
            this.ribbonMenuAddBelow.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonMenuAddBelow.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonMenuAddBelow.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddItemsClick);
            // 
            // ribbonMenuAddAbove
            // 
            this.ribbonMenuAddAbove.Caption = "Above";
            this.ribbonMenuAddAbove.Id = "adxRibbonButton_b727f299063d4c089ede49ee19bc8458";
            this.ribbonMenuAddAbove.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonMenuAddAbove.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonMenuAddAbove.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddItemsAboveClick);
            // 
            // ribbonButtonDeleteSelected
            // 
            this.ribbonButtonDeleteSelected.Caption = "Delete Item(s)";
            this.ribbonButtonDeleteSelected.Glyph = global::SelteTra.Properties.Images.delete_selected_rows;
            this.ribbonButtonDeleteSelected.Id = "adxRibbonButton_48571e14373b44ad8d26528679d75351";
            this.ribbonButtonDeleteSelected.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonDeleteSelected.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonDeleteSelected.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonDeleteItemsClick);
            // 
            // ribbonButtonToggleColumn
            // 
            this.ribbonButtonToggleColumn.Caption = "Toggle column freeze";
            this.ribbonButtonToggleColumn.Glyph = global::SelteTra.Properties.Images.toggle_column_freeze;
            this.ribbonButtonToggleColumn.Id = "adxRibbonButton_e4c42b87773c4da69cea63798db59bea";
            this.ribbonButtonToggleColumn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonToggleColumn.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonToggleColumn.ToggleButton = true;
            this.ribbonButtonToggleColumn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonToggleColumnClick);
            // 
            // ribbonGroupClipboard
            // 
            this.ribbonGroupClipboard.Caption = "Clipboard";
            this.ribbonGroupClipboard.Id = "adxRibbonGroup_dc2cae90650b43599c7436c0bc164f80";
            this.ribbonGroupClipboard.IdMso = "GroupClipboard";
            this.ribbonGroupClipboard.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupClipboard.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonGroupFont
            // 
            this.ribbonGroupFont.Caption = "Font";
            this.ribbonGroupFont.Id = "adxRibbonGroup_078eb556b5f74600ac7f35c1b15728c7";
            this.ribbonGroupFont.IdMso = "GroupFont";
            this.ribbonGroupFont.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupFont.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonGroupProofing
            // 
            this.ribbonGroupProofing.Caption = "Proofing";
            this.ribbonGroupProofing.Id = "adxRibbonGroup_3b5ad9d81c9d4e95b338effee9f25f6e";
            this.ribbonGroupProofing.IdMso = "GroupProofing";
            this.ribbonGroupProofing.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupProofing.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonGroupInfo
            // 
            this.ribbonGroupInfo.Caption = "Documentary Evidence";
            this.ribbonGroupInfo.Controls.Add(this.ribbonButtonShowLinks);
            this.ribbonGroupInfo.Controls.Add(this.ribbonButtonAddLink);
            this.ribbonGroupInfo.Id = "adxRibbonGroup_424cfef3c2b5429b9819777448d23bd5";
            this.ribbonGroupInfo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupInfo.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonGroupInfo.ScreenTip = "Documentary Evidence";
            // 
            // ribbonButtonShowLinks
            // 
            this.ribbonButtonShowLinks.Caption = "Show Linked Documents";
            this.ribbonButtonShowLinks.Glyph = global::SelteTra.Properties.Images.info;
            this.ribbonButtonShowLinks.Id = "adxRibbonButton_fdea681025264b169d747a92317505ad";
            this.ribbonButtonShowLinks.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonShowLinks.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonShowLinks.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonShowLinks.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonShowLinksClick);
            // 
            // ribbonButtonAddLink
            // 
            this.ribbonButtonAddLink.Caption = "Add Link";
            this.ribbonButtonAddLink.Glyph = global::SelteTra.Properties.Images.add;
            this.ribbonButtonAddLink.Id = "adxRibbonButton_12d684b9a309442eb7f89abaa524aa3e";
            this.ribbonButtonAddLink.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddLink.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAddLink.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonAddLink.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddLinkClick);
            // 
            // ribbonGroupAbout
            // 
            this.ribbonGroupAbout.Caption = "GRC Playbook";
            this.ribbonGroupAbout.Controls.Add(this.ribbonButtonAbout);
            this.ribbonGroupAbout.Controls.Add(this.ribbonButtonCheckUpdates);
            this.ribbonGroupAbout.Id = "adxRibbonGroup_ebc336d64b46465fbdc818b4de7c8812";
            this.ribbonGroupAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupAbout.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonAbout
            // 
            this.ribbonButtonAbout.Caption = "About";
            this.ribbonButtonAbout.Glyph = global::SelteTra.Properties.Images.about_new;
            this.ribbonButtonAbout.Id = "adxRibbonButton_b4d57272b3e342079a73ccf564585c81";
            this.ribbonButtonAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAbout.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAbout.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonAbout.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAboutClick);
            // 
            // ribbonButtonCheckUpdates
            // 
            this.ribbonButtonCheckUpdates.Caption = "Check for Updates";
            this.ribbonButtonCheckUpdates.Controls.Add(this.ribbonButtonCheckRevisions);
            this.ribbonButtonCheckUpdates.Controls.Add(this.ribbonButtonCheckAddinVersion);
            this.ribbonButtonCheckUpdates.Glyph = global::SelteTra.Properties.Images.updates;
            this.ribbonButtonCheckUpdates.Id = "adxRibbonSplitButton_29911986b26f4724bb7940a09fa4d215";
            this.ribbonButtonCheckUpdates.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonCheckUpdates.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonCheckUpdates.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            // 
            // ribbonButtonCheckRevisions
            // 
            this.ribbonButtonCheckRevisions.Caption = "Check for Smart Compliance Template revisions";
            this.ribbonButtonCheckRevisions.Id = "adxRibbonButton_65b80761714e4364bb99d11da4cd1849";
            this.ribbonButtonCheckRevisions.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonCheckRevisions.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonCheckRevisions.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonCheckRevisionsClick);
            // 
            // ribbonButtonCheckAddinVersion
            // 
            this.ribbonButtonCheckAddinVersion.Caption = "Check for Assessment Runtime Engine updates";
            this.ribbonButtonCheckAddinVersion.Id = "adxRibbonButton_7e09a28edb3b44df98ce5945cd6fe027";
            this.ribbonButtonCheckAddinVersion.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonCheckAddinVersion.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonCheckAddinVersion.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonCheckAddinVersionClick);
            // 
            // ribbonTabInsert
            // 
            this.ribbonTabInsert.Caption = "Insert";
            this.ribbonTabInsert.Controls.Add(this.adxRibbonGroup5);
            this.ribbonTabInsert.Controls.Add(this.adxRibbonGroup1);
            this.ribbonTabInsert.Controls.Add(this.adxRibbonGroup2);
            this.ribbonTabInsert.Controls.Add(this.adxRibbonGroup3);
            this.ribbonTabInsert.Controls.Add(this.adxRibbonGroup4);
            this.ribbonTabInsert.Id = "adxRibbonTab_521b46f3e0534b0499efac243ff56a48";
            this.ribbonTabInsert.IdMso = "TabInsert";
            this.ribbonTabInsert.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabInsert.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabInsertPropertyChanging);
            // 
            // adxRibbonGroup5
            // 
            this.adxRibbonGroup5.Caption = "Clipboard";
            this.adxRibbonGroup5.Controls.Add(this.adxRibbonSplitButton1);
            this.adxRibbonGroup5.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup5.Controls.Add(this.adxRibbonSplitButton2);
            this.adxRibbonGroup5.Controls.Add(this.adxRibbonButton2);
            this.adxRibbonGroup5.Id = "adxRibbonGroup_fc6ebce3909b480da08a8a266144203a";
            this.adxRibbonGroup5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup5.InsertBeforeIdMso = "GroupInsertIllustrations";
            this.adxRibbonGroup5.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonGroup5.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabInsertClipboardGroupPropertyChanging);
            // 
            // adxRibbonSplitButton1
            // 
            this.adxRibbonSplitButton1.Caption = "Paste";
            this.adxRibbonSplitButton1.Controls.Add(this.adxRibbonMenu1);
            this.adxRibbonSplitButton1.Id = "adxRibbonSplitButton_30ef84372d874c11a516e6a5e70a2c18";
            this.adxRibbonSplitButton1.IdMso = "PasteMenu";
            this.adxRibbonSplitButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonSplitButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonSplitButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            // 
            // adxRibbonMenu1
            // 
            this.adxRibbonMenu1.Caption = "adxRibbonMenu1";
            this.adxRibbonMenu1.Id = "adxRibbonMenu_8e180317646744f7b92fa6ce664f8c6d";
            this.adxRibbonMenu1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonMenu1.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            // 
            // adxRibbonButton1
            // 
            this.adxRibbonButton1.Caption = "Cut";
            this.adxRibbonButton1.Id = "adxRibbonButton_f113c3075b254054b02738632eae7b2e";
            this.adxRibbonButton1.IdMso = "Cut";
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // adxRibbonSplitButton2
            // 
            this.adxRibbonSplitButton2.Caption = "Copy";
            this.adxRibbonSplitButton2.Controls.Add(this.adxRibbonMenu2);
            this.adxRibbonSplitButton2.Id = "adxRibbonSplitButton_21b6f9ce284a4e5e9ca547d2f12ee24d";
            this.adxRibbonSplitButton2.IdMso = "CopySplitButton";
            this.adxRibbonSplitButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonSplitButton2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // adxRibbonMenu2
            // 
            this.adxRibbonMenu2.Caption = "adxRibbonMenu2";
            this.adxRibbonMenu2.Id = "adxRibbonMenu_78fa40da6f344b84b730651deacb6c60";
            this.adxRibbonMenu2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // adxRibbonButton2
            // 
            this.adxRibbonButton2.Caption = "Format Painter";
            this.adxRibbonButton2.Id = "adxRibbonButton_4efb414df807476f992413c72c715a0e";
            this.adxRibbonButton2.IdMso = "FormatPainter";
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonButton2.ToggleButton = true;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "Tables";
            this.adxRibbonGroup1.Id = "adxRibbonGroup_a149e5f136a44214a738285e6626a754";
            this.adxRibbonGroup1.IdMso = "GroupInsertTablesExcel";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonGroup1.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabInsertGroupPropertyChanging);
            // 
            // adxRibbonGroup2
            // 
            this.adxRibbonGroup2.Caption = "Add-ins";
            this.adxRibbonGroup2.Id = "adxRibbonGroup_bc3479d2db27408c82b4efceee7507cc";
            this.adxRibbonGroup2.IdMso = "GroupOfficeExtension";
            this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonGroup2.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabInsertGroupPropertyChanging);
            // 
            // adxRibbonGroup3
            // 
            this.adxRibbonGroup3.Caption = "Filters";
            this.adxRibbonGroup3.Id = "adxRibbonGroup_818d040f68e54173bb60d706bb1ac5b1";
            this.adxRibbonGroup3.IdMso = "GroupSlicerInsert";
            this.adxRibbonGroup3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup3.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonGroup3.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabInsertGroupPropertyChanging);
            // 
            // adxRibbonGroup4
            // 
            this.adxRibbonGroup4.Caption = "Symbols";
            this.adxRibbonGroup4.Id = "adxRibbonGroup_e647768628624cdbb141215ab3e41034";
            this.adxRibbonGroup4.IdMso = "GroupInsertSymbols";
            this.adxRibbonGroup4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup4.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonGroup4.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabInsertGroupPropertyChanging);
            // 
            // ribbonTabFormulas
            // 
            this.ribbonTabFormulas.Caption = "Formulas";
            this.ribbonTabFormulas.Id = "adxRibbonTab_0560c1ae2895451ab34e8d27589eb116";
            this.ribbonTabFormulas.IdMso = "TabFormulas";
            this.ribbonTabFormulas.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabFormulas.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabPropertyChanging);
            // 
            // ribbonTabData
            // 
            this.ribbonTabData.Caption = "Data";
            this.ribbonTabData.Id = "adxRibbonTab_e97d111ea72c4d8882b985cc47881de6";
            this.ribbonTabData.IdMso = "TabData";
            this.ribbonTabData.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabData.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabPropertyChanging);
            // 
            // ribbonTabReview
            // 
            this.ribbonTabReview.Caption = "Review";
            this.ribbonTabReview.Id = "adxRibbonTab_ed1b81d8a6f240ab8faff8fbb72ab228";
            this.ribbonTabReview.IdMso = "TabReview";
            this.ribbonTabReview.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabReview.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabPropertyChanging);
            // 
            // ribbonTabDeveloper
            // 
            this.ribbonTabDeveloper.Caption = "Developer";
            this.ribbonTabDeveloper.Id = "adxRibbonTab_99988b5e0d33431da8a9e9042205eaa2";
            this.ribbonTabDeveloper.IdMso = "TabDeveloper";
            this.ribbonTabDeveloper.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabDeveloper.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabPropertyChanging);
            // 
            // ribbonTabHelp
            // 
            this.ribbonTabHelp.Caption = "Help";
            this.ribbonTabHelp.Id = "adxRibbonTab_23e940ca847d4611b5aea926f217c0d5";
            this.ribbonTabHelp.IdMso = "HelpTab";
            this.ribbonTabHelp.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabHelp.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabPropertyChanging);
            // 
            // adxExcelAppEvents
            // 
            this.adxExcelAppEvents.SheetActivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.OnSheetActivate);
            this.adxExcelAppEvents.SheetDeactivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.OnSheetDeactivate);
            this.adxExcelAppEvents.WorkbookOpen += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.OnWorkbookOpen);
            this.adxExcelAppEvents.WorkbookActivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.OnWorkbookActivate);
            this.adxExcelAppEvents.WorkbookBeforeClose += new AddinExpress.MSO.ADXHostBeforeAction_EventHandler(this.OnWorkbookBeforeClose);
            this.adxExcelAppEvents.WorkbookBeforeSave += new AddinExpress.MSO.ADXHostBeforeSave_EventHandler(this.OnWorkbookBeforeSave);
            this.adxExcelAppEvents.WorkbookBeforePrint += new AddinExpress.MSO.ADXHostBeforeAction_EventHandler(this.OnWorkbookBeforePrint);
            this.adxExcelAppEvents.WindowActivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.OnWindowActivate);
            this.adxExcelAppEvents.WindowDeactivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.OnWindowDeactivate);
            // 
            // ribbonTabFile
            // 
            this.ribbonTabFile.Caption = "File";
            this.ribbonTabFile.Id = "adxRibbonTab_3dee976e49ca4645b6707aad04c555d5";
            this.ribbonTabFile.IdMso = "TabFile";
            this.ribbonTabFile.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabFile.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabPropertyChanging);
            // 
            // cellContextMenu
            // 
            this.cellContextMenu.CommandBarName = "Cell";
            this.cellContextMenu.CommandBarTag = "f1750c52-6197-4769-8933-3e3839854e65";
            this.cellContextMenu.Controls.Add(this.addNewValidationButton);
            this.cellContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.cellContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.cellContextMenu.Temporary = true;
            this.cellContextMenu.UpdateCounter = 24;
            // 
            // addNewValidationButton
            // 
            this.addNewValidationButton.AfterID = 21437;
            this.addNewValidationButton.BeginGroup = true;
            this.addNewValidationButton.Caption = "Add new Choice List item";
            this.addNewValidationButton.ControlTag = "d79d6a61-70d9-4d00-bcd3-bd5f60310f6c";
            this.addNewValidationButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.addNewValidationButton.Temporary = true;
            this.addNewValidationButton.UpdateCounter = 23;
            this.addNewValidationButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.OnAddNewValidationButtonClick);
            // 
            // xlTaskPanesManager
            // 
            this.xlTaskPanesManager.Items.Add(this.xlTaskPanesCollectionItem1);
            this.xlTaskPanesManager.SetOwner(this);
            // 
            // xlTaskPanesCollectionItem1
            // 
            this.xlTaskPanesCollectionItem1.AllowedDropPositions = AddinExpress.XL.ADXExcelAllowedDropPositions.Right | AddinExpress.XL.ADXExcelAllowedDropPositions.Bottom;
            this.xlTaskPanesCollectionItem1.AlwaysShowHeader = true;
            this.xlTaskPanesCollectionItem1.CloseButton = true;
            this.xlTaskPanesCollectionItem1.IsDragDropAllowed = true;
            this.xlTaskPanesCollectionItem1.IsHiddenStateAllowed = false;
            this.xlTaskPanesCollectionItem1.IsMinimizedStateAllowed = false;
            this.xlTaskPanesCollectionItem1.Position = AddinExpress.XL.ADXExcelTaskPanePosition.Bottom;
            this.xlTaskPanesCollectionItem1.TaskPaneClassName = "SelteTra.XlTaskPane";
            this.xlTaskPanesCollectionItem1.UseOfficeThemeForBackground = false;
            // 
            // ribbonTabVRA
            // 
            this.ribbonTabVRA.Caption = "GRC Playbook";
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupFile2);
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupEdit2);
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupEditAndDisplay2);
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupClipboard2);
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupFont2);
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupProofing2);
            this.ribbonTabVRA.Controls.Add(this.ribbonGroupAbout2);
            this.ribbonTabVRA.Id = "adxRibbonTab_3de6bef3de9a4ac28ccceaf7dd17b9dd";
            this.ribbonTabVRA.InsertBeforeIdMso = "TabHome";
            this.ribbonTabVRA.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonTabVRA.Visible = false;
            this.ribbonTabVRA.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonTabVRA_PropertyChanging);
            // 
            // ribbonGroupFile2
            // 
            this.ribbonGroupFile2.Caption = "File";
            this.ribbonGroupFile2.Controls.Add(this.ribbonButtonSave2);
            this.ribbonGroupFile2.Controls.Add(this.ribbonButtonSaveAs2);
            this.ribbonGroupFile2.Controls.Add(this.ribbonButtonPrint2);
            this.ribbonGroupFile2.Controls.Add(this.ribbonButtonPrintPreview2);
            this.ribbonGroupFile2.Id = "adxRibbonGroup_791c695b3b4a427faa1ef85c54fd3213";
            this.ribbonGroupFile2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupFile2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonSave2
            // 
            this.ribbonButtonSave2.Caption = "Save";
            this.ribbonButtonSave2.Glyph = global::SelteTra.Properties.Images.save;
            this.ribbonButtonSave2.Id = "adxRibbonButton_79e9ab7f6c6a48be8f49fc8e3d43b4aa";
            this.ribbonButtonSave2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonSave2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonSave2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonSaveClick);
            // 
            // ribbonButtonSaveAs2
            // 
            this.ribbonButtonSaveAs2.Caption = "Save As";
            this.ribbonButtonSaveAs2.Glyph = global::SelteTra.Properties.Images.save_as;
            this.ribbonButtonSaveAs2.Id = "adxRibbonButton_51a0eaf6f8e84011bb67e360940d1df1";
            this.ribbonButtonSaveAs2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonSaveAs2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonSaveAs2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonSaveAsClick);
            // 
            // ribbonButtonPrint2
            // 
            this.ribbonButtonPrint2.Caption = "Print";
            this.ribbonButtonPrint2.Glyph = global::SelteTra.Properties.Images.print;
            this.ribbonButtonPrint2.Id = "adxRibbonButton_210a51670d114e1498f382d1f0cde807";
            this.ribbonButtonPrint2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonPrint2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonPrint2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonPrintClick);
            // 
            // ribbonButtonPrintPreview2
            // 
            this.ribbonButtonPrintPreview2.Caption = "Print Preview";
            this.ribbonButtonPrintPreview2.Glyph = global::SelteTra.Properties.Images.print_preview;
            this.ribbonButtonPrintPreview2.Id = "adxRibbonButton_f722fb3ea83d4068a45e9386e385b4ee";
            this.ribbonButtonPrintPreview2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonPrintPreview2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonPrintPreview2.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonPrintPreview2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonPreviewClick);
            // 
            // ribbonGroupEdit2
            // 
            this.ribbonGroupEdit2.Caption = "Edit";
            this.ribbonGroupEdit2.Controls.Add(this.ribbonButtonUndo2);
            this.ribbonGroupEdit2.Controls.Add(this.ribbonButtonRedo2);
            this.ribbonGroupEdit2.Id = "adxRibbonGroup_4d920e6ad07943439c68043d7efde5a9";
            this.ribbonGroupEdit2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupEdit2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonUndo2
            // 
            this.ribbonButtonUndo2.Caption = "Undo";
            this.ribbonButtonUndo2.Glyph = global::SelteTra.Properties.Images.undo;
            this.ribbonButtonUndo2.Id = "adxRibbonButton_50b24935c3fe497890f341b395e663ef";
            this.ribbonButtonUndo2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonUndo2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonUndo2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonUndoClick);
            // 
            // ribbonButtonRedo2
            // 
            this.ribbonButtonRedo2.Caption = "Redo";
            this.ribbonButtonRedo2.Glyph = global::SelteTra.Properties.Images.redo;
            this.ribbonButtonRedo2.Id = "adxRibbonButton_0f41645f7357461f924ca4d9bc89ad0d";
            this.ribbonButtonRedo2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonRedo2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonRedo2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonRedoClick);
            // 
            // ribbonGroupEditAndDisplay2
            // 
            this.ribbonGroupEditAndDisplay2.Caption = "Edit and Display";
            this.ribbonGroupEditAndDisplay2.Controls.Add(this.ribbontButtonAddCategory);
            this.ribbonGroupEditAndDisplay2.Controls.Add(this.ribbonButtonAddCategoryItem);
            this.ribbonGroupEditAndDisplay2.Controls.Add(this.ribbonButtonDeleteCategory);
            this.ribbonGroupEditAndDisplay2.Id = "adxRibbonGroup_56af6198f82e495c84f5bf99eea88a52";
            this.ribbonGroupEditAndDisplay2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupEditAndDisplay2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbontButtonAddCategory
            // 
            this.ribbontButtonAddCategory.Caption = "Add Category Row";
            this.ribbontButtonAddCategory.Controls.Add(this.adxRibbonMenu4);
            this.ribbontButtonAddCategory.Glyph = global::SelteTra.Properties.Images.copy_selected_rows;
            this.ribbontButtonAddCategory.Id = "adxRibbonSplitButton_05398f3279df461fa8ffc5871c99954a";
            this.ribbontButtonAddCategory.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbontButtonAddCategory.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbontButtonAddCategory.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddCategoryClick);
            this.ribbontButtonAddCategory.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonEdit2Controls_PropertyChanging);
            // 
            // adxRibbonMenu4
            // 
            this.adxRibbonMenu4.Caption = "adxRibbonMenu4";
            this.adxRibbonMenu4.Controls.Add(this.ribbonButtonAddCategoryAbove);
            this.adxRibbonMenu4.Controls.Add(this.ribbonButtonAddCategoryBelow);
            this.adxRibbonMenu4.Id = "adxRibbonMenu_67f220d5dfee4c1684b3f735d304014c";
            this.adxRibbonMenu4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu4.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonAddCategoryAbove
            // 
            this.ribbonButtonAddCategoryAbove.Caption = "Above";
            this.ribbonButtonAddCategoryAbove.Id = "adxRibbonButton_f1b252153b2c46e8862066c142ca9c51";
            this.ribbonButtonAddCategoryAbove.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddCategoryAbove.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAddCategoryAbove.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddCategoryClick);
            // 
            // ribbonButtonAddCategoryBelow
            // 
            this.ribbonButtonAddCategoryBelow.Caption = "Below";
            this.ribbonButtonAddCategoryBelow.Id = "adxRibbonButton_d5d5eb70a9a74319b405157c121e167f";
            this.ribbonButtonAddCategoryBelow.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddCategoryBelow.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAddCategoryBelow.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddCategoryBelowClick);
            // 
            // ribbonButtonAddCategoryItem
            // 
            this.ribbonButtonAddCategoryItem.Caption = "Add Item row";
            this.ribbonButtonAddCategoryItem.Controls.Add(this.adxRibbonMenu5);
            this.ribbonButtonAddCategoryItem.Glyph = global::SelteTra.Properties.Images.copy_selected_rows;
            this.ribbonButtonAddCategoryItem.Id = "adxRibbonSplitButton_e8de800002d045c89b7d14f4f2ae9d46";
            this.ribbonButtonAddCategoryItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddCategoryItem.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAddCategoryItem.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddCategoryItemClick);
            this.ribbonButtonAddCategoryItem.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonEdit2Controls_PropertyChanging);
            // 
            // adxRibbonMenu5
            // 
            this.adxRibbonMenu5.Caption = "adxRibbonMenu5";
            this.adxRibbonMenu5.Controls.Add(this.ribbonButtonAddCategoryItemAbove);
            this.adxRibbonMenu5.Controls.Add(this.RibbonButtonAddCategoryItemBelow);
            this.adxRibbonMenu5.Id = "adxRibbonMenu_fd72eefb4a5c493186bfdb609f92fb9d";
            this.adxRibbonMenu5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu5.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonAddCategoryItemAbove
            // 
            this.ribbonButtonAddCategoryItemAbove.Caption = "Above";
            this.ribbonButtonAddCategoryItemAbove.Id = "adxRibbonButton_c256ea953f01422a935a089950171c0a";
            this.ribbonButtonAddCategoryItemAbove.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAddCategoryItemAbove.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAddCategoryItemAbove.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddCategoryItemClick);
            // 
            // RibbonButtonAddCategoryItemBelow
            // 
            this.RibbonButtonAddCategoryItemBelow.Caption = "Below";
            this.RibbonButtonAddCategoryItemBelow.Id = "adxRibbonButton_0c2de3f8f7734543abdd50a109249704";
            this.RibbonButtonAddCategoryItemBelow.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.RibbonButtonAddCategoryItemBelow.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.RibbonButtonAddCategoryItemBelow.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAddCategoryItemBelowClick);
            // 
            // ribbonButtonDeleteCategory
            // 
            this.ribbonButtonDeleteCategory.Caption = "Delete Category or Item row(s)";
            this.ribbonButtonDeleteCategory.Glyph = global::SelteTra.Properties.Images.delete_selected_rows;
            this.ribbonButtonDeleteCategory.Id = "adxRibbonButton_bf2c1a18024c41c6ae1843436c3c3612";
            this.ribbonButtonDeleteCategory.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonDeleteCategory.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonDeleteCategory.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonDeleteCategoryClick);
            this.ribbonButtonDeleteCategory.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.OnRibbonEdit2Controls_PropertyChanging);
            // 
            // ribbonGroupClipboard2
            // 
            this.ribbonGroupClipboard2.Caption = "Clipboard";
            this.ribbonGroupClipboard2.Id = "adxRibbonGroup_a3f892f0fd2345f299e16d480037487d";
            this.ribbonGroupClipboard2.IdMso = "GroupClipboard";
            this.ribbonGroupClipboard2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupClipboard2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonGroupFont2
            // 
            this.ribbonGroupFont2.Caption = "Font";
            this.ribbonGroupFont2.Id = "adxRibbonGroup_912f09518a224cf0bca2b6d54ad78de2";
            this.ribbonGroupFont2.IdMso = "GroupFont";
            this.ribbonGroupFont2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupFont2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonGroupProofing2
            // 
            this.ribbonGroupProofing2.Caption = "Proofing";
            this.ribbonGroupProofing2.Id = "adxRibbonGroup_4200fdb40605413f9cc338224d1cbee7";
            this.ribbonGroupProofing2.IdMso = "GroupProofing";
            this.ribbonGroupProofing2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupProofing2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonGroupAbout2
            // 
            this.ribbonGroupAbout2.Caption = "Info";
            this.ribbonGroupAbout2.Controls.Add(this.ribbonButtonAbout2);
            this.ribbonGroupAbout2.Id = "adxRibbonGroup_46db528b96dc49a2a8d0ccc51b8201ca";
            this.ribbonGroupAbout2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupAbout2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // ribbonButtonAbout2
            // 
            this.ribbonButtonAbout2.Caption = "About";
            this.ribbonButtonAbout2.Glyph = global::SelteTra.Properties.Images.about;
            this.ribbonButtonAbout2.Id = "adxRibbonButton_3efa75b1cb0a49c6beffe69931a310e7";
            this.ribbonButtonAbout2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonButtonAbout2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.ribbonButtonAbout2.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonXControlSizeLarge;
            this.ribbonButtonAbout2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.OnRibbonButtonAboutClick);
            // 
            // AddinModule
            // 
            this.AddinName = "SelteTraCOM";
            this.HandleShortcuts = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.OnAddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.OnAddinStartupComplete);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.OnAddinBeginShutdown);
            this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.OnAddinSendMessage);
            this.OnKeyDown += new AddinExpress.MSO.ADXKeyDown_EventHandler(this.OnAddinKeyDown);
            this.OnRibbonBeforeCreate += new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(this.OnAddinRibbonBeforeCreate);
            this.OnRibbonLoaded += new AddinExpress.MSO.ADXRibbonLoaded_EventHandler(this.OnAddinRibbonLoaded);
        }
	}
}

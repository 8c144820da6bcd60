using ADXAddinModule = AddinExpress.MSO.ADXAddinModule;
using ADXCancelEventArgs = AddinExpress.MSO.ADXCancelEventArgs;
using ADXExcelWorksheetEvents = AddinExpress.MSO.ADXExcelWorksheetEvents;
using ADXRibbonXMLData = AddinExpress.MSO.ADXRibbonXMLData;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra  {
	/// <summary>
	/// Every worksheet event is overridden with an empty body, so none of these events produces any
	/// action in this handler.
	/// </summary>
	public class Playbook_WorksheetEvents : ADXExcelWorksheetEvents {
		#region ADXExcelWorksheetEvents interface
		public override void ProcessActivate() {
		}

		public override void ProcessBeforeDoubleClick(object target, int elementID, int arg1, int arg2, ADXCancelEventArgs e) {
		}

		public override void ProcessBeforeRightClick(object target, ADXCancelEventArgs e) {
		}

		public override void ProcessCalculate() {
		}

		public override void ProcessChange(object target) {
		}

		public override void ProcessDeactivate() {
		}

		public override void ProcessDragOver() {
		}

		public override void ProcessDragPlot() {
		}

		public override void ProcessFollowHyperlink(object target) {
		}

		public override void ProcessMouseDown(int button, int shift, int x, int y) {
		}

		public override void ProcessMouseMove(int button, int shift, int x, int y) {
		}

		public override void ProcessMouseUp(int button, int shift, int x, int y) {
		}

		public override void ProcessPivotTableUpdate(object target) {
		}

		public override void ProcessResize() {
		}

    public override void ProcessSelect(int elementID, int arg1, int arg2) {
    }

    public override void ProcessSelectionChange(object target) {
    }

    public override void ProcessSeriesChange(int seriesIndex, int pointIndex) {
		}
    #endregion

    protected Excel._Application ExcelApp;

    /// <summary>
    /// The host application, as the sheet handlers name it.
    /// </summary>
    protected Excel._Application Application => ExcelApp;

    /// <summary>
    /// The sheet the events come from: the active sheet while the user acts on it.
    /// </summary>
    protected Excel._Worksheet Sheet => ExcelApp?.ActiveSheet as Excel._Worksheet;

    /// <summary>
    /// Runs after the selection changed, with the value the active cell held before.
    /// </summary>
    protected virtual void ProcessSelectionChanged(Excel._Worksheet sheet, Excel.Range target, SelectionChangedInfo changed) {
    }

    /// <summary>
    /// Edit handlers of a sheet type: true when the edit was handled.
    /// </summary>
    protected virtual bool AlterWorksheet_Start(Excel.Range target) {
      return false;
    }

    protected virtual bool AlterWorksheet_Finish(Excel.Range target) {
      return false;
    }

    /// <summary>
    /// A range of the sheet the events come from, by address.
    /// </summary>
    protected Excel.Range gcRange(string address) {
      return Sheet?.Range[address];
    }

    protected bool Intersect(Excel.Range a, Excel.Range b) {
      return a != null && b != null && ExcelApp.Intersect(a, b) != null;
    }
   
    protected AddinModule module = AddinModule.CurrentInstance;

    /// <summary>
    /// The base class is bound to the current add-in module, and the host application is cached as
    /// the Excel application for later use by subclasses.
    /// </summary>
    public Playbook_WorksheetEvents() : base((ADXAddinModule)AddinModule.CurrentInstance) {
      this.ExcelApp = this.Module.HostApplication as Excel._Application;
    }
  }

  /// <summary>
  /// What a selection change hands on: the value the active cell held before.
  /// </summary>
  public class SelectionChangedInfo {
    public string activeCellValue;
  }

  /// <summary>
  /// Turns screen updating and events off for a block (using) and back to what they were after.
  /// </summary>
  class ExcelAppService : System.IDisposable {
    private readonly Excel._Application app;
    private readonly bool screenUpdating, enableEvents, noScreenUpdating, noEvents;

    private ExcelAppService(Excel._Application app, bool noScreenUpdating, bool noEvents) {
      this.app = app;
      this.noScreenUpdating = noScreenUpdating;
      this.noEvents = noEvents;
      screenUpdating = app.ScreenUpdating;
      enableEvents = app.EnableEvents;
      if (noScreenUpdating) app.ScreenUpdating = false;
      if (noEvents) app.EnableEvents = false;
    }

    public static ExcelAppService Create(Excel._Application app, bool noScreenUpdating, bool noEvents) {
      return new ExcelAppService(app, noScreenUpdating, noEvents);
    }

    public void Dispose() {
      if (noScreenUpdating) app.ScreenUpdating = screenUpdating;
      if (noEvents) app.EnableEvents = enableEvents;
    }
  }
}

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
   
    protected AddinModule module = AddinModule.CurrentInstance;

    /// <summary>
    /// The base class is bound to the current add-in module, and the host application is cached as
    /// the Excel application for later use by subclasses.
    /// </summary>
    public Playbook_WorksheetEvents() : base((ADXAddinModule)AddinModule.CurrentInstance) {
      this.ExcelApp = this.Module.HostApplication as Excel._Application;
    }
  }
}

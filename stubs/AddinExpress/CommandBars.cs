// Stand-in for Add-in Express on a machine without Excel, COM or the vendor's library: a context menu
// of Excel's command bars and its buttons. Nothing is shown; a host lists the module's ContextMenus
// (for example after a right-click that no handler cancelled) and clicks a button with PerformClick.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);

    /// <summary>Buttons added to one of Excel's context menus (CommandBarName, e.g. "Cell").</summary>
    public class ADXContextMenu : Component
    {
        public ADXContextMenu() { }
        public ADXContextMenu(IContainer container) { container?.Add(this); }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public List<ADXCommandBarButton> Controls { get; } = new List<ADXCommandBarButton>();
    }

    public class ADXCommandBarButton : Component
    {
        public ADXCommandBarButton() { }
        public ADXCommandBarButton(IContainer container) { container?.Add(this); }

        public string Caption { get; set; }
        public string ControlTag { get; set; }
        /// <summary>The Excel control the button is placed after.</summary>
        public int AfterID { get; set; }
        public bool BeginGroup { get; set; }
        public bool Visible { get; set; } = true;
        public Color ImageTransparentColor { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }

        public event ADXClick_EventHandler Click;

        /// <summary>For the host: the user clicks the button.</summary>
        public void PerformClick() => Click?.Invoke(this);
    }
}

/*
 * A task pane container that sets its right padding to 8 scaled by the owner's DPI and draws
 * itself by calling DrawControls only.
 */
using System.Windows.Forms;
using AddinExpress.Extensions;

namespace SelteTra
{
    public class XLCustomTaskpane : ADXContainerControlXL
    {
        public override Padding Padding
        {
            get
            {
                var padding = base.Padding;
                padding.Right = Utils.GetDPISize(8, Owner.DPI);
                return padding;
            }
        }
        protected override void OnDraw(DrawContainerControlArgs e)
        {
            e.DrawControls();
        }

    }
}

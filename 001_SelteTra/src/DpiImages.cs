/*
 * Supplies checkbox and filter-box sprite sheets sized for the screen DPI, and locates single
 * glyphs within them. DpiImage keeps one cached image per control state. It fills each slot on
 * first request through virtual getters, which fall back from pressed to hover to normal.
 * CheckBoxImage and FilterBoxImage override the normal getter to pick a sheet by DPI band, and
 * they compute a glyph's rectangle from its index and state. Callers fetch the sheet with
 * GetImage(state, dpi) and cut a glyph out with GetImageRect. Reset clears the cached slots so
 * that a new DPI takes effect.
 */
using System.Drawing;

namespace SelteTra
{
    public static class DpiImages
    {
        /// <summary>
        /// Single shared instances, so their cached images are shared by every caller.
        /// </summary>
        public static CheckBoxImage CheckBox = new CheckBoxImage();
        public static FilterBoxImage FilterBox = new FilterBoxImage();


        public class DpiImage
        {
            Image image;
            Image imageHover;
            Image imageClicked;

            public virtual Image GetImage(int dpi)
            {
                return null;
            }

            /// <summary>
            /// Hover and pressed fall back to the normal image, so overriding only GetImage makes
            /// all three slots hold the same sheet.
            /// </summary>
            protected virtual Image GetImageHover(int dpi)
            {
                return GetImage(dpi);
            }

            protected virtual Image GetImageClicked(int dpi)
            {
                return GetImageHover(dpi);
            }

            /// <summary>
            /// Once a slot is filled, its image is returned for any later dpi until Reset runs;
            /// isUp and any other state use the normal slot.
            /// </summary>
            public Image GetImage(ControlState state, int dpi)
            {
                switch (state)
                {
                    case ControlState.isFocused:
                        if (imageHover == null)
                            imageHover = GetImageHover(dpi);
                        return imageHover;
                    case ControlState.isPressed:
                        if (imageClicked == null)
                            imageClicked = GetImageClicked(dpi);
                        return imageClicked;
                    default:
                        if (image == null)
                            image = GetImage(dpi);
                        return image;
                }
            }

            public void Reset()
            {
                imageHover = null;
                imageClicked = null;
                image = null;
            }
        }

        public class CheckBoxImage : DpiImage
        {
            public override Image GetImage(int dpi)
            {
                if (dpi >= 192)
                    return Images.checkbox_192;
                else if (dpi >= 168)
                    return Images.checkbox_168;
                else if (dpi >= 144)
                    return Images.checkbox_144;
                else if (dpi >= 120)
                    return Images.checkbox_120;
                else
                    return Images.checkbox_96;
            }

            /// <summary>
            /// The sheet is laid out with rows by imageIndex and columns by state (up 0, focused 1,
            /// pressed 2), with cells one pixel apart and a one-pixel outer margin. Example at dpi
            /// 144, index 2, pressed: w=h=20, y=1+21*2=43, x=1+21*2=43.
            /// </summary>
            public Rectangle GetImageRect(int imageIndex, ControlState state, int dpi)
            {
                int y = 0;
                int w = 13;
                int h = 13;
                int part = 1;
                int px = 0;

                if (dpi >= 192)
                    w = h = 26;
                else if (dpi >= 168)
                    w = h = 23;
                else if (dpi >= 144)
                    w = h = 20;
                else if (dpi >= 120)
                    w = h = 16;

                y = 1 + (h + 1) * imageIndex;
                switch (state)
                {
                    case ControlState.isFocused:
                        px = 1;
                        break;
                    case ControlState.isPressed:
                        px = 2;
                        break;
                }
                return new Rectangle(1 + (w + part) * px, y, w, h);
            }
        }

        public class FilterBoxImage : DpiImage
        {
            public override Image GetImage(int dpi)
            {
                if (dpi >= 192)
                    return Images.filterbox_192;
                else if (dpi >= 168)
                    return Images.filterbox_168;
                else if (dpi >= 144)
                    return Images.filterbox_144;
                else if (dpi >= 120)
                    return Images.filterbox_120;
                else
                    return Images.filterbox_96;
            }

            /// <summary>
            /// Same grid as the checkbox sheet but without the outer margin. Example at dpi 120,
            /// index 1, focused: w=h=10, y=11, x=11.
            /// </summary>
            public Rectangle GetImageRect(int imageIndex, ControlState state, int dpi)
            {
                int y = 0;
                int w = 8;
                int h = 8;
                int part = 1;
                int px = 0;

                if (dpi >= 192)
                    w = h = 16;
                else if (dpi >= 168)
                    w = h = 14;
                else if (dpi >= 144)
                    w = h = 12;
                else if (dpi >= 120)
                    w = h = 10;

                y = (h + 1) * imageIndex;
                switch (state)
                {
                    case ControlState.isFocused:
                        px = 1;
                        break;
                    case ControlState.isPressed:
                        px = 2;
                        break;
                }
                return new Rectangle((w + part) * px, y, w, h);
            }
        }
    }
}

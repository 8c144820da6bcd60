/*
 * Wraps one LinkedRow as an owner-drawn list box entry showing an icon, the file name and a
 * readable size, all dimmed when the row has no target. The constructor copies Index, Row and Link
 * and picks an icon through IconLib, falling back to the default icon. ToLinkedRow builds a new
 * LinkedRow back from those fields. DrawItem renders into an off-screen bitmap, scaling every
 * offset by the owner's DPI, and copies the finished bitmap to the list box in one call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SelteTra.Dialogs
{
    class DocumentListboxItem : IListboxItem
    {
        private IconItem iconItem;
        private CustomListBox owner;
        private StateElement buttonTrash;

        public LinkFile LinkFile { get; private set; }
        public int TargetRow { get; internal set; }
        public int Index { get; private set; }
        public string LinkId
        {
            get
            {
                return LinkFile.Id;
            }
        }

        public DocumentListboxItem(CustomListBox owner, LinkedRow linkRow)
        {
            this.owner = owner;
            Index = linkRow.Index;
            TargetRow = linkRow.Row;
            LinkFile = linkRow.Link;
            // With no LinkFile, or with a file name that has no extension, extension is null or
            // empty, and the icon lookup is skipped.
            string extension = LinkFile != null ? System.IO.Path.GetExtension(LinkFile.FileName) : null;
            
            if (!string.IsNullOrEmpty(extension))
            {
                // The null check that follows sees the icon only if this callback has already run;
                // otherwise the default icon is kept.
                IconLib.Instance.GetFileProperties(extension, (fileType, fileIcon) =>
                {
                    iconItem = fileIcon; // IconItem for Get Image (It can be null for default icon)
                });
            }
            if (iconItem == null)
                iconItem = IconLib.Instance.GetDefaultIcon();
            buttonTrash = new StateElement();
        }

        public bool Highlighted { get; set; }

        internal LinkedRow ToLinkedRow()
        {
            // LinkFile.Id is dereferenced, so this call requires a non-null LinkFile.
            return new LinkedRow(Index, TargetRow, LinkFile.Id, LinkFile);
        }

        public bool Tagged { get; private set; }

        public void DrawItem(DrawItemEventArgs e)
        {
            // All drawing goes into this bitmap, which is the size of e.Bounds, and the list box
            // receives the finished item in a single DrawImage call at the end.
            Bitmap bmp = new Bitmap(e.Bounds.Width, e.Bounds.Height);
            Graphics g = Graphics.FromImage(bmp);
            Rectangle rc = new Rectangle(Point.Empty, e.Bounds.Size);

            // Selection is checked first, so a selected item never shows the highlight colour.
            if (e.State.HasFlag(DrawItemState.Selected))
            {
                SolidBrush brush = new SolidBrush(Color.FromArgb(214, 224, 231));
                g.FillRectangle(brush, rc);
                brush.Dispose();
            }
            else if (Highlighted)
            {
                SolidBrush brush = new SolidBrush(Color.FromArgb(241, 248, 252));
                g.FillRectangle(brush, rc);
                brush.Dispose();
            }
            else
            {
                g.Clear(Color.White);
            }

            // The 40-unit iconSize reserves a left column for the icon, and both text lines start
            // after it. The 32-unit icon is centred vertically: with a height of 46 and cy of 32,
            // its top is (46-32)/2 = 7.
            int iconSize = Utils.GetDPISize(40, owner.DPI);
            Image img = iconItem != null ? iconItem.GetImage() : null;
            if (img != null)
            {
                int cx, cy;
                cx = cy = Utils.GetDPISize(32, owner.DPI);
                Rectangle rc2 = new Rectangle(Utils.GetDPISize(3, owner.DPI), (rc.Height - cy) / 2, cx, cy);

                // A TargetRow greater than 0 draws the icon unchanged. Otherwise the icon goes
                // through the shared BlackWhiteMatrix with Matrix33, the alpha scale, set to 0.5,
                // and the old factor is restored afterwards so other users of the shared matrix
                // are unaffected.
                if (TargetRow > 0)
                    g.DrawImage(img, rc2);
                else
                {
                    ImageAttributes imgAttributes = new ImageAttributes();
                          
                    var factor = Utils.BlackWhiteMatrix.Matrix33;
                    Utils.BlackWhiteMatrix.Matrix33 = 0.5F; // -- make document icon transparent. no-link.
                    imgAttributes.SetColorMatrix(Utils.BlackWhiteMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);   
                    // The source rectangle is the whole image, so it is scaled to the icon size
                    // as the linked icon is.
                    g.DrawImage(img, rc2, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, imgAttributes);
                    Utils.BlackWhiteMatrix.Matrix33 = factor;
                    imgAttributes.Dispose();
                }
            }

            // Linked rows use near-black text and unlinked rows use grey. The same brush is then
            // recoloured for the lighter size line.
            var brushColor = new SolidBrush(TargetRow > 0 ? Color.FromArgb(12, 12, 12) :
                                                            Color.FromArgb(144, 144, 144));


            StringFormat sf = StringFormat.GenericTypographic;
            sf.Trimming = StringTrimming.EllipsisCharacter;
            // LineLimit together with ellipsis trimming keeps each string inside its rectangle:
            // the name at offset 6 with height 20, and the size at offset 22.
            sf.FormatFlags = StringFormatFlags.LineLimit;

            g.DrawString(ToString(), e.Font, brushColor,
                new Rectangle(rc.Left + iconSize, rc.Top + Utils.GetDPISize(6, owner.DPI), rc.Width - iconSize - Utils.GetDPISize(8, owner.DPI), Utils.GetDPISize(20, owner.DPI)), sf);

            brushColor.Color = TargetRow > 0 ? Color.Gray : Color.FromArgb(193, 193, 193);
            g.DrawString(getSizeStr(), e.Font, brushColor,
                new Rectangle(rc.Left + iconSize, rc.Top + Utils.GetDPISize(22, owner.DPI), rc.Width - iconSize - Utils.GetDPISize(8, owner.DPI), Utils.GetDPISize(24, owner.DPI)), sf);
            brushColor.Dispose();
            sf.Dispose();

            e.Graphics.DrawImage(bmp, e.Bounds.Location);

            g.Dispose();
            bmp.Dispose();
        }

        /// <summary>
        /// No sub-element position is reported; -1 is always returned.
        /// </summary>
        public int HitTest(Point pt)
        {
            return -1;
        }

        public override string ToString()
        {
            if (LinkFile == null)
                return base.ToString();
            return LinkFile.FileName;
        }

        /// <summary>
        /// The trash element is returned only when pt lies inside its Bounds; otherwise the result
        /// is null.
        /// </summary>
        StateElement IListboxItem.FindElement(Point pt)
        {
            if (buttonTrash.Bounds.Contains(pt))
            {
                return buttonTrash;
            }

            return null;
        }

        /// <summary>
        /// Units are decimal and the comparisons are strict: 1,500,000 gives "1.5 MB", 2,048 gives
        /// "2 kB", and exactly 1000 gives "1,000 Bytes". The result is empty when there is no
        /// LinkFile.
        /// </summary>
        private string getSizeStr()
        {
            if (LinkFile != null)
            {
                long size = LinkFile.FileSize;
                if (size > 1000000)
                {
                    return (size / (float)1000000).ToString("#,##0.#") + " MB";
                }
                else if (size > 1000)
                {
                    return (size / (float)1000).ToString("#,##0.#") + " kB";
                }
                return size.ToString("#,##0") + " Bytes";
            }
            return string.Empty;
        }

    }


}

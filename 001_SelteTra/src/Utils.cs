/*
 * Static helpers with no shared state beyond a lazily loaded cursor. Most of them scale a Windows
 * Forms layout to a monitor's DPI relative to the 96 DPI baseline; the rest handle folders and
 * file names, split text into lines or length-limited groups, show a file dialog, hash text or
 * save images. Only the layout scaling calls another helper, GetDPISize, which it uses for
 * fallback margins.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SelteTra
{
    static class Utils
    {
        private const int IDC_HAND = 32649;

        /// <summary>
        /// Scales a size given at 96 DPI: 26 at 144 DPI gives 39, and at 120 DPI the result 32.5
        /// rounds to 32 because Convert.ToInt32 rounds halves to even. A non-positive dpi returns
        /// baseSize unchanged.
        /// </summary>
        public static int GetDPISize(int baseSize, int dpi)
        {
            if (dpi <= 0) return baseSize;
            //https://docs.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-enable-high-dpi-awareness-for-your-application
            return Convert.ToInt32((baseSize * (dpi / 96f)));
        }

        /// <summary>
        /// Scales each descendant of root by dpiFactor, but not root itself, and recurses into a
        /// container only after resizing it, so its children fit its new size. Checks run from the
        /// most anchors to the fewest because HasFlag with combined flags needs all of them. A
        /// control anchored to opposite sides keeps its scaled right and bottom margins and takes
        /// its size from the parent; a negative margin, meaning the control runs past its parent's
        /// edge, becomes 26 pixels at this DPI.
        /// </summary>
        public static void UpdateDPI(Control root, int dpi, float dpiFactor)
        {
            foreach (Control ctrl in root.Controls)
            {
                if (ctrl.Anchor.HasFlag(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right))
                {
                    var right = ctrl.Parent.Width - ctrl.Right;
                    if (right < 0) right = GetDPISize(26, dpi);
                    var bottom = ctrl.Parent.Height - ctrl.Bottom;
                    if (bottom < 0) bottom = GetDPISize(26, dpi);
                    ctrl.Location = new Point(Convert.ToInt32(ctrl.Location.X * dpiFactor), Convert.ToInt32(ctrl.Location.Y * dpiFactor));
                    ctrl.Size = new Size(
                        ctrl.Parent.Width - ctrl.Left - Convert.ToInt32(right * dpiFactor),
                        ctrl.Parent.Height - ctrl.Top - Convert.ToInt32(bottom * dpiFactor));
                }
                else if (ctrl.Anchor.HasFlag(AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right))
                {
                    var right = ctrl.Parent.Width - ctrl.Right;
                    if (right < 0) right = GetDPISize(26, dpi);
                    var bottom = ctrl.Parent.Height - ctrl.Location.Y;
                    ctrl.Location = new Point(Convert.ToInt32(ctrl.Location.X * dpiFactor), ctrl.Parent.Height - Convert.ToInt32(bottom * dpiFactor));
                    ctrl.Size = new Size(
                        ctrl.Parent.Width - ctrl.Left - Convert.ToInt32(right * dpiFactor),
                        Convert.ToInt32(ctrl.Height * dpiFactor));
                }
                else if (ctrl.Anchor.HasFlag(AnchorStyles.Left | AnchorStyles.Right))
                {
                    var right = ctrl.Parent.Width - ctrl.Right;
                    if (right < 0) right = GetDPISize(26, dpi);
                    ctrl.Location = new Point(Convert.ToInt32(ctrl.Location.X * dpiFactor), Convert.ToInt32(ctrl.Location.Y * dpiFactor));
                    ctrl.Size = new Size(ctrl.Parent.Width - ctrl.Left - Convert.ToInt32(right * dpiFactor), Convert.ToInt32(ctrl.Height * dpiFactor));
                }
                else if (ctrl.Anchor.HasFlag(AnchorStyles.Bottom) || ctrl.Anchor.HasFlag(AnchorStyles.Right))
                {
                    ctrl.Size = new Size(Convert.ToInt32(ctrl.Width * dpiFactor), Convert.ToInt32(ctrl.Height * dpiFactor));
                    // Measures from the control's left and top edges to the parent's far edges and
                    // scales that distance to keep the control pinned. E.g. parent width 400, X
                    // 300, factor 1.5: 100 becomes 150, so left is 250.
                    var right = ctrl.Parent.Width - ctrl.Location.X;
                    var bottom = ctrl.Parent.Height - ctrl.Location.Y;
                    var left = 0;
                    var top = 0;
                    if (ctrl.Anchor.HasFlag(AnchorStyles.Right))
                        left = ctrl.Parent.Width - Convert.ToInt32(right * dpiFactor);
                    else
                        left = Convert.ToInt32(ctrl.Location.X * dpiFactor);
                    if (ctrl.Anchor.HasFlag(AnchorStyles.Bottom))
                        top = ctrl.Parent.Height - Convert.ToInt32(bottom * dpiFactor);
                    else
                        top = Convert.ToInt32(ctrl.Location.Y * dpiFactor);
                    ctrl.Location = new Point(left, top);
                }
                else
                    ctrl.Bounds = Rectangle.Round(
                        new RectangleF(
                            ctrl.Left * dpiFactor,
                            ctrl.Top * dpiFactor,
                            ctrl.Width * dpiFactor,
                            ctrl.Height * dpiFactor));
                if (ctrl.Controls.Count > 0)
                    UpdateDPI(ctrl, dpi, dpiFactor);
                ctrl.Font = new Font(ctrl.Font.FontFamily, ctrl.Font.Size * dpiFactor, ctrl.Font.Style, ctrl.Font.Unit);
                var ctrlPadding = ctrl.Padding;
                ctrl.Padding = new Padding(
                    Convert.ToInt32(ctrlPadding.Left * dpiFactor),
                    Convert.ToInt32(ctrlPadding.Top * dpiFactor),
                    Convert.ToInt32(ctrlPadding.Right * dpiFactor),
                    Convert.ToInt32(ctrlPadding.Bottom * dpiFactor));
                (ctrl as ISupportDPI)?.SetDPI(dpi);
            }
        }

        /// <summary>
        /// Deletes files directly in dir that match pattern and were created before beforeDate. Any
        /// exception ends the loop silently and leaves later files in place.
        /// </summary>
        public static void DeleteOldFiles(string dir, string pattern, DateTime beforeDate)
        {
            if (Directory.Exists(dir))
            {
                try
                {
                    DirectoryInfo d = new DirectoryInfo(dir);
                    FileInfo[] Files = d.GetFiles(pattern, SearchOption.TopDirectoryOnly); //Getting files
                    foreach (FileInfo file in Files)
                    {
                        if (file.CreationTime < beforeDate)
                            File.Delete(file.FullName);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, for null or empty text. Splits on \r\n, \n or \r, and a
        /// trailing line break adds no empty final line.
        /// </summary>
        public static List<string> GetLines(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            List<string> lst = new List<string>();
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lst.Add(line);
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns fileName as is when it does not exist. Otherwise it appends " (n)", where n
        /// counts the files in that folder whose names start with the base name, counted on
        /// while that name is taken. Example: with Report.xlsx and Report (1).xlsx present, it
        /// gives "Report (2).xlsx"; with Report.xlsx and Report (2).xlsx, "Report (3).xlsx".
        /// </summary>
        public static string GetFileName(string fileName)
        {
            if (!File.Exists(fileName)) return fileName;
            var path = Path.GetDirectoryName(fileName);
            var name = Path.GetFileNameWithoutExtension(fileName);
            var ext = Path.GetExtension(fileName);
            DirectoryInfo d = new DirectoryInfo(path);
            var count = d.GetFiles().Count(f => f.Name.StartsWith(name));
            while (File.Exists(Path.Combine(path, $"{name} ({count}){ext}"))) count++;
            return Path.Combine(path, $"{name} ({count}){ext}");
        }
        /// <summary>
        /// Joins subFolders onto the system temp path, creates that folder when it is missing, and
        /// returns it with a trailing separator so a file name can be appended.
        /// </summary>
        public static string GetTempFolder(params string[] subFolders)
        {
            var sep = $"{Path.DirectorySeparatorChar}";
            var dir = Path.GetTempPath();
            if (subFolders != null && subFolders.Length > 0)
            {
                dir += string.Join(sep, subFolders);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }

            return $"{dir}{sep}";
        }

        /// <summary>
        /// Returns the application-data folder plus subFolders, created when missing even without
        /// subfolders, with a trailing separator; IconLib appends its file name to this.
        /// </summary>
        public static string GetUserDataLocation(params string[] subFolders)
        {
            var sep = $"{Path.DirectorySeparatorChar}";
            var dir = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);
            if (subFolders != null && subFolders.Length > 0)
                dir += sep + string.Join(sep, subFolders);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return $"{dir}{sep}";
        }

        /// <summary>
        /// Groups strings greedily in order. Each string is added before the limit is checked, so a
        /// group closes with the string that first pushes the text plus one separator per item past
        /// maxLen, and a group can exceed it. Example, maxLen 5, separator ",": aaa gives 3+1=4,
        /// bbb gives 6+2=8 and closes [aaa,bbb], and cc is left as [cc].
        /// </summary>
        public static List<List<string>> SplitByParts(List<string> source, int maxLen, string separator = null)
        {
            List<List<string>> results = new List<List<string>>();
            var len = 0;
            var sepLen = string.IsNullOrEmpty(separator) ? 0 : separator.Length;
            List<string> currentPart = new List<string>();
            foreach (var str in source)
            {
                len += str.Length;
                currentPart.Add(str);
                // length + part length * separator length
                if (len + currentPart.Count * sepLen > maxLen)
                {
                    len = 0;
                    results.Add(currentPart);
                    currentPart = new List<string>();
                }
            }
            if (currentPart.Count > 0)
                results.Add(currentPart);
            return results;
        }

        /// <summary>
        /// Uses 72 points per inch: 96 pixels at 96 DPI are 72 points, and 12 points at 144 DPI
        /// round to 24 pixels.
        /// </summary>
        internal static float ToPoints(int pixels, int dpi)
        {
            return pixels * 72f / dpi;
        }

        internal static int ToPixels(float points, int dpi)
        {
            return (int) Math.Round(points * dpi / 72f);
        }

        /// <summary>
        /// Shows a modal dialog with All files as the first, default filter. It passes the chosen
        /// path to getFile only when the user presses OK and returns the dialog result either way.
        /// </summary>
        internal static DialogResult ShowOpenFileDialog(Action<string> getFile)
        {
            var d = new OpenFileDialog();
            var lst = new List<string>
            {
                "All files (*.*)|*.*",
                "Text files (*.txt)|*.txt",
                "Image Files|*.bmp;*.jpg;*.gif;*.png;*.ico",
                @"Excel Files (*.xl*)|*.xl*"
            };
            d.Filter = string.Join(@"|", lst);
            var res = d.ShowDialog();
            if(res == DialogResult.OK)
            {
                getFile(d.FileName);
            }
            d.Dispose();
            return res;
        }

        /// <summary>
        /// Joins words with "|" before hashing, so ("a","b") and ("a|b") give the same result, and
        /// ASCII encoding turns non-ASCII characters into '?'. Returns 32 uppercase hex digits.
        /// </summary>
        public static string ComputeHash(params string[] words)
        {
            using (MD5 md5 = MD5.Create())
            {
                //Compute hash from the bytes of text  
                md5.ComputeHash(Encoding.ASCII.GetBytes(string.Join("|", words)));

                //Get hash result after compute it  
                byte[] result = md5.Hash;

                StringBuilder strBuilder = new StringBuilder();
                foreach (byte b in result)
                {
                    //Change it into 2 hexadecimal digits  
                    //for each byte  
                    strBuilder.Append(b.ToString("X2"));
                }
                return strBuilder.ToString();
            }
        }

        private static Cursor systemHandCursor = null;
        /// <summary>
        /// Loaded on first access; if loading throws, null is returned and the next access tries
        /// again.
        /// </summary>
        public static Cursor SystemHandCursor
        {
            get
            {
                if (systemHandCursor == null)
                {
                    try
                    {
                        systemHandCursor = new Cursor(WinAPI.LoadCursor(IntPtr.Zero, IDC_HAND));
                    }
                    catch (Exception) { }
                }
                return systemHandCursor;
            }
        }

        /// <summary>
        /// Creates or overwrites fileName and writes the icon in ICO format.
        /// </summary>
        public static void SaveIcon(Icon icon, string fileName)
        {
            FileStream fileStream = new FileStream(fileName, FileMode.Create);
            icon.Save(fileStream);
            fileStream.Dispose();
        }

        //Colors weights to convert to greyscale. They are just properties of human eyes
        public static ColorMatrix BlackWhiteMatrix
            = new ColorMatrix(new float[][]
            { //From http://tech.pro/tutorial/660/csharp-tutorial-convert-a-color-image-to-grayscale
              new float[] {0.299f, 0.299f, 0.299f, 0, 0},
              new float[] {0.587f, 0.587f, 0.587f, 0, 0},
              new float[] {0.114f, 0.114f, 0.114f, 0, 0},
              new float[] { 0, 0, 0, 1, 0 },
              new float[] { 0, 0, 0, 0, 1}});
    }
}

/*
 * Caches file-type icons and descriptions keyed by extension, persisted in a binary file under the
 * user's application-data folder. A static initializer loads Instance. GetFileProperties fills the
 * cache from the Windows registry on demand, AddIcon takes the icon associated with an existing
 * file, and SetDefaultIcon stores a fallback under a sentinel key. Save writes the whole cache and
 * then disposes and empties it, so icons handed out earlier are disposed and the instance starts
 * over empty.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace SelteTra
{
    [Serializable]
    public class IconLib
    {
        /// <summary>
        /// Created lazily by the Icons property; entries are matched by exact, case-sensitive
        /// comparison of Ext.
        /// </summary>
        List<IconItem> icons;

        List<IconItem> Icons
        {
            get
            {
                if (icons == null) icons = new List<IconItem>();
                return icons;
            }
            set => icons = value;
        }

        /// <summary>
        /// Only written to and read from the file; no lookup uses it. Load gives new caches the
        /// system DPI.
        /// </summary>
        int Dpi = 96;
        /// <summary>
        /// Path.GetExtension returns an empty string or one starting with a dot, so this key never
        /// collides with entries made by AddIcon.
        /// </summary>
        public readonly string DefaultFileExtension = "~~~";

        private IconLib(int dpi)
        {
            Dpi = dpi;
        }

        /// <summary>
        /// A missing, unreadable or malformed file is not an error: any exception leaves lib null,
        /// and an empty cache at the system DPI is used instead.
        /// </summary>
        static IconLib Load()
        {
            IconLib lib = null;
            var path = Utils.GetUserDataLocation("GRC Playbook Limited", "Global Report Application") + "iconlib.bin";
            int dpi = DPIAwareAPI.GetDpiForSystem();
            if (File.Exists(path))
            {
                try
                {
                    using (var stream = File.Open(path, FileMode.Open))
                    {
                        if (stream != null)
                        {
                            lib = ReadFrom(stream);
                        }
                    }
                }
                catch (Exception)
                { lib = null; }
            }
            if (lib == null)
                lib = new IconLib(dpi);
            return lib;
        }

        internal void Save()
        {
            using (var stream = File.Open(Utils.GetUserDataLocation("GRC Playbook Limited", "Global Report Application") + "iconlib.bin", FileMode.Create))
            {
                WriteTo(stream);
            }
            foreach(var ico in Icons)
            {
                ico.Dispose();
            }
            Icons.Clear();
        }

        /// <summary>
        /// File layout, mirrored by WriteTo: Int32 DPI, Int32 count, then for each entry a
        /// length-prefixed UTF-8 extension, a Boolean telling whether a file type string follows,
        /// that string if so, an Int32 byte count and that many bytes of icon data. A zero byte
        /// count restores the entry with a null icon.
        /// </summary>
        private static IconLib ReadFrom(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                var lib = new IconLib(reader.ReadInt32());
                var count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    var ext = reader.ReadString();
                    var fileType = reader.ReadBoolean() ? reader.ReadString() : null;
                    var length = reader.ReadInt32();
                    var data = reader.ReadBytes(length);
                    Icon icon = null;
                    if (data.Length > 0)
                    {
                        using (var ms = new MemoryStream(data))
                            icon = new Icon(ms);
                    }
                    lib.Icons.Add(new IconItem(ext, icon, fileType));
                }
                return lib;
            }
        }

        private void WriteTo(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(Dpi);
                writer.Write(Icons.Count);
                foreach (var ico in Icons)
                {
                    // A null extension is stored as empty and reads back as an empty string, not
                    // as null.
                    writer.Write(ico.Ext ?? string.Empty);
                    writer.Write(ico.FileType != null);
                    if (ico.FileType != null)
                        writer.Write(ico.FileType);
                    byte[] data = new byte[0];
                    if (ico.Icon != null)
                    {
                        using (var ms = new MemoryStream())
                        {
                            ico.Icon.Save(ms);
                            data = ms.ToArray();
                        }
                    }
                    writer.Write(data.Length);
                    writer.Write(data);
                }
            }
        }

        /// <summary>
        /// Runs once when the type is initialized; nothing reloads the file after Save.
        /// </summary>
        public static IconLib Instance = Load();

        /// <summary>
        /// Does nothing when the file is missing or its extension is already cached. The cached
        /// FileType is the extension itself, such as ".pdf", not a registry description.
        /// </summary>
        public void AddIcon(string path)
        {
            if (File.Exists(path))
            {
                var ext = Path.GetExtension(path);
                var itm = Icons.FirstOrDefault(item => item.Ext == ext);
                if (itm == null)
                {
                    var ic = Icon.ExtractAssociatedIcon(path);
                    var fileType = ext;
                    itm = new IconItem(ext, ic, fileType);
                    Icons.Add(itm);
                }
            }
        }

        /// <summary>
        /// Only the first icon supplied is kept; later calls leave the existing default untouched.
        /// </summary>
        public void SetDefaultIcon(Icon icon)
        {
            var itm = Icons.FirstOrDefault(item => item.Ext == DefaultFileExtension);
            if (itm == null)
            {
                itm = new IconItem(DefaultFileExtension, icon, string.Empty);
                Icons.Add(itm);
            }
        }

        public IconItem GetDefaultIcon()
        {
            return Icons.FirstOrDefault(item => item.Ext == DefaultFileExtension);
        }

        /// <summary>
        /// Resolves an extension such as ".txt" to a ProgID, and through it to a description and an
        /// icon, then always calls callBack synchronously with the cached item's FileType and the
        /// item. The registry is queried only when no entry exists or the cached one has no icon.
        /// The cache changes only when an icon is found, so a failed lookup repeats on every call
        /// and the callback gets nulls or the iconless entry.
        /// </summary>
        internal void GetFileProperties(string extension, Action<string, IconItem> callBack)
        {
            var itm = Icons.FirstOrDefault(item => item.Ext == extension);
            if (itm == null || itm.Icon == null)
            {
                object r = null; // the value in Registry's specific key
                RegistryKey k = Registry.ClassesRoot.OpenSubKey(extension); // every file type should have a subkey in this path

                if (k != null)
                    r = k.GetValue(null); // if the 'default' value contains the associated ProgID, then we're done here

                if (r == null)
                {
                    // else get the list all possible ProgIDs that may be associated with the file extension
                    using (var extKey = k) k = k?.OpenSubKey("OpenWithProgids");
                    // When the extension key is absent, k is null here and the UserChoice lookup
                    // below is tried.
                    if (k != null)
                        r = k.GetValueNames().FirstOrDefault(v => v.Contains(extension)); // and choose one that contains the extension
                }

                // if it still wasn't found...
                if (r == null)
                {
                    // get the user choice from ui
                    k?.Close();
                    k = Registry.CurrentUser.OpenSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{extension}\UserChoice");
                    if (k != null)
                        r = k.GetValue("ProgId");
                }

                // if it still wasn't found, then the extension isn't recognized, so we stop here
                if (r != null)
                {
                    // r is now holding the ProgID, so we take the associated icon from another subkey, which may contain the icon reference in one of two forms: an actual embedded icon or a resource reference
                    k?.Close();
                    // r may come from the extension's default value, from a value name under
                    // OpenWithProgids or from the UserChoice ProgId; each is looked up the same
                    // way under HKEY_CLASSES_ROOT.
                    k = Registry.ClassesRoot.OpenSubKey(r.ToString());
                    if (k != null)
                    {
                        // The ProgID key's default value is the readable type description that
                        // becomes FileType; it may be null.
                        var ti = k.GetValue(null) as string;
                        using (var progIdKey = k) k = k.OpenSubKey("DefaultIcon");
                        if (k != null)
                        {
                            var v = k.GetValue(null) as string;
                            if (!string.IsNullOrEmpty(v))
                            {
                                // DefaultIcon holds "path,index": "app.dll",2 gives path app.dll
                                // once quotes are removed, and index 2. A value without a comma,
                                // or with a non-numeric index, yields no icon.
                                var val = v.Split(new[] { ',' });
                                var path = val.Length > 0 ? val[0].Replace("\"", "") : string.Empty;
                                var index = 0;
                                if (val.Length > 1)
                                {
                                    if (int.TryParse(val[1], out index))
                                    {
                                        var icon = GetIconFromResource(path, index);
                                        if (icon != null)
                                        {
                                            // An entry cached without an icon is replaced, not duplicated.
                                            Icons.Remove(itm);
                                            itm = new IconItem(extension, icon, ti);
                                            Icons.Add(itm);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                k?.Close();
            }
            callBack?.Invoke(itm?.FileType, itm);
        }

        /// <summary>
        /// Asks ExtractIconEx for up to 32 small and large icons starting at resourceID and returns
        /// a clone of the first small one, or null when none is extracted or any exception occurs.
        /// The finally block destroys every handle that was filled in, including the one the clone
        /// was made from.
        /// </summary>
        internal static Icon GetIconFromResource(string libPath, int resourceID)
        {
            IntPtr[] pLargeIcon = new IntPtr[32];
            IntPtr[] pSmallIcon = new IntPtr[32];
            try
            {
                var res = WinAPI.ExtractIconEx(libPath, resourceID, pSmallIcon, pLargeIcon, 32);
                if (res > 0 && pSmallIcon[0] != IntPtr.Zero)
                {
                    return Icon.FromHandle(pSmallIcon[0]).Clone() as Icon;
                }
            }
            catch (Exception) { }
            finally
            {
                foreach (IntPtr iconPtr in pSmallIcon)
                {
                    if (iconPtr != IntPtr.Zero)
                        WinAPI.DestroyIcon(iconPtr);
                }
                foreach (IntPtr iconPtr in pLargeIcon)
                {
                    if (iconPtr != IntPtr.Zero)
                        WinAPI.DestroyIcon(iconPtr);
                }
            }
            return null;
        }
    }


    /// <summary>
    /// One cache entry: an extension key, an optional icon and a file-type text that may be null or
    /// empty. GetImage needs a non-null Icon; it converts the icon once and keeps the bitmap until
    /// Dispose, which releases both.
    /// </summary>
    [Serializable]
    public class IconItem
    {
        internal string FileType { get; private set; }
        internal string Ext { get; private set; }
        internal Icon Icon { get; private set; }

        Bitmap image;
        internal IconItem(string ext, Icon icon, string fileType)
        {
            Ext = ext;
            Icon = icon;
            FileType = fileType;
        }

        public void Dispose()
        {
            if (Icon != null) Icon.Dispose();
            if (image != null) image.Dispose();
        }

        public Bitmap GetImage()
        {
            if (image == null) image = Icon.ToBitmap();
            return image;
        }
    }
}

// Stand-in for the Office core types (Microsoft.Office.Core) on a machine without Office (no COM
// here), backed by ClosedXML: command bars keep plain state, document properties are the workbook's
// custom properties in ClosedXML. Member names and shapes follow
// 002_SelteTra/src/Microsoft/Office/Core/Indexer.cs so the two can be merged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }

    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeString = 4,
        msoPropertyTypeFloat = 5,
    }

    /// <summary>Bars are made on first use by name and remembered; no bar has controls here.</summary>
    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>(StringComparer.OrdinalIgnoreCase);
        internal CommandBars() { }

        public CommandBar this[object Index]
        {
            get
            {
                string name = Convert.ToString(Index);
                if (!bars.TryGetValue(name, out CommandBar bar)) bars[name] = bar = new CommandBar();
                return bar;
            }
        }
    }

    public class CommandBar
    {
        internal CommandBar() { }
        public bool Enabled { get; set; } = true;

        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            return null;
        }

        public void Reset() { Enabled = true; }
    }

    public class CommandBarControl
    {
        internal CommandBarControl() { }
        public bool Enabled { get; set; } = true;
        public void Reset() { Enabled = true; }
    }

    /// <summary>The workbook's custom document properties, kept in ClosedXML's CustomProperties.</summary>
    public class DocumentProperties : IEnumerable
    {
        private readonly XLWorkbook xl;
        internal DocumentProperties(XLWorkbook xl) { this.xl = xl; }

        private List<IXLCustomProperty> List => xl.CustomProperties.ToList();

        public DocumentProperty this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    var p = List.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (p == null) throw new ArgumentException("Invalid property name: " + name);
                    return new DocumentProperty(xl, p.Name);
                }
                int n = Convert.ToInt32(Index);
                var all = List;
                if (n < 1 || n > all.Count) throw new ArgumentOutOfRangeException(nameof(Index));
                return new DocumentProperty(xl, all[n - 1].Name);
            }
        }

        public int Count => List.Count;

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (List.Any(x => string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A property with this name already exists: " + Name);
            AddRaw(xl, Name, DocumentProperty.Coerce(Type, Value));
            return new DocumentProperty(xl, Name);
        }

        internal static void AddRaw(XLWorkbook xl, string name, object v)
        {
            switch (v)
            {
                case bool b: xl.CustomProperties.Add(name, b); break;
                case DateTime d: xl.CustomProperties.Add(name, d); break;
                case double d: xl.CustomProperties.Add(name, d); break;
                case int i: xl.CustomProperties.Add(name, i); break;
                default: xl.CustomProperties.Add(name, Convert.ToString(v) ?? string.Empty); break;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return List.Select(p => new DocumentProperty(xl, p.Name)).ToList().GetEnumerator();
        }
    }

    public class DocumentProperty
    {
        private readonly XLWorkbook xl;
        private string name;
        internal DocumentProperty(XLWorkbook xl, string name) { this.xl = xl; this.name = name; }

        private IXLCustomProperty Prop => xl.CustomProperties.First(x => x.Name == name);

        public object Value
        {
            get { return Prop.Value; }
            set
            {
                var p = Prop;
                if (value is long || value is float || value is decimal || value is short) value = Convert.ToDouble(value);
                if (value == null) value = string.Empty;
                p.Value = value;
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                object v = Prop.Value;
                xl.CustomProperties.Delete(name);
                DocumentProperties.AddRaw(xl, value, v);
                name = value;
            }
        }

        internal static object Coerce(object type, object value)
        {
            if (type == null || type is System.Reflection.Missing) return value;
            switch ((MsoDocProperties)Convert.ToInt32(type))
            {
                case MsoDocProperties.msoPropertyTypeNumber: return Convert.ToInt32(value);
                case MsoDocProperties.msoPropertyTypeFloat: return Convert.ToDouble(value);
                case MsoDocProperties.msoPropertyTypeBoolean: return Convert.ToBoolean(value);
                case MsoDocProperties.msoPropertyTypeDate: return Convert.ToDateTime(value);
                default: return Convert.ToString(value) ?? string.Empty;
            }
        }
    }
}

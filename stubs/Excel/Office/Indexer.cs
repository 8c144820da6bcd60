// Stand-in for the Office core types (Microsoft.Office.Core) on a machine without Office (no COM
// here): the command bar, font, fill, chart text and document property types that the two parts call, with
// the member shapes of the Office type library. The COM attributes (Guid, TypeIdentifier,
// ComImport, DispId, MethodImpl) are left out: Mono cannot bind them. Command bars keep plain
// state; document properties are the workbook's custom properties in ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Core
{
	public class CommandBar
	{
		internal CommandBar() { }

		public bool Enabled
		{
			get;
			set;
		} = true;

		/// <summary>No bar has controls here: nothing is found.</summary>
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
	
	/// <summary>
	/// RGB is the default member, so reading the object itself gives the colour value.
	/// </summary>
	[DefaultMember("RGB")]
	public class ColorFormat
	{
		internal ColorFormat() { }

		public int RGB
		{
			get;
			set;
		}
	}

	public class FillFormat
	{
		internal FillFormat() { }

		public ColorFormat ForeColor
		{
			get;
			set;
		} = new ColorFormat();
	}

	public class Font2
	{
		internal Font2() { }

		public MsoTriState Bold
		{
			get;
			set;
		} = MsoTriState.msoFalse;
		
		public float Size
		{
			get;
			set;
		} = 10f;

		public FillFormat Fill
		{
			get;
		} = new FillFormat();
	}

	/// <summary>The text frame of a chart element (Office 2007 text model).</summary>
	public class TextFrame2
	{
		internal TextFrame2() { }

		public TextRange2 TextRange
		{
			get;
		} = new TextRange2();

		public MsoTriState HasText => string.IsNullOrEmpty(TextRange.Text) ? MsoTriState.msoFalse : MsoTriState.msoTrue;

		public MsoTriState WordWrap
		{
			get;
			set;
		} = MsoTriState.msoTrue;
	}

	/// <summary>
	/// Text of a chart element with its font; chart fields are kept as "[TYPE]" placeholders in the
	/// text (a cell range field as its formula), since nothing is drawn here.
	/// </summary>
	public class TextRange2
	{
		internal TextRange2() { }

		public string Text
		{
			get;
			set;
		} = string.Empty;

		public Font2 Font
		{
			get;
		} = new Font2();

		/// <summary>
		/// Reached by the add-in through Type.InvokeMember (with an MsoChartFieldType or its number),
		/// so it is a real public method taking the field type as an object.
		/// </summary>
		public TextRange2 InsertChartField(object ChartFieldType, object Formula = null, object Position = null)
		{
			var type = (MsoChartFieldType)Convert.ToInt32(ChartFieldType);
			string field = type == MsoChartFieldType.msoChartFieldRange || type == MsoChartFieldType.msoChartFieldFormula
				? "[" + Convert.ToString(Formula) + "]"
				: "[" + type.ToString().Substring("msoChartField".Length).ToUpperInvariant() + "]";
			int at = Position == null || Position is Missing ? -1 : Convert.ToInt32(Position);
			Text = at < 1 || at > Text.Length ? Text + field : Text.Insert(at - 1, field);
			return this;
		}

		public TextRange2 InsertChartField(object ChartFieldType, object Formula)
		{
			return InsertChartField(ChartFieldType, Formula, null);
		}
	}

	public enum MsoChartFieldType
	{
		msoChartFieldBubbleSize = 1,
		msoChartFieldCategoryName = 2,
		msoChartFieldPercentage = 3,
		msoChartFieldSeriesName = 4,
		msoChartFieldValue = 5,
		msoChartFieldFormula = 6,
		msoChartFieldRange = 7,
	}

	/// <summary>
	/// Values come from the Office type library; -2 is the mixed state returned for a selection
	/// with differing bevels.
	/// </summary>
	public enum MsoBevelType
	{
		msoBevelTypeMixed = -2,
		msoBevelNone = 1,
		msoBevelRelaxedInset = 2,
		msoBevelCircle = 3,
		msoBevelSlope = 4,
		msoBevelCross = 5,
		msoBevelAngle = 6,
		msoBevelSoftRound = 7,
		msoBevelConvex = 8,
		msoBevelCoolSlant = 9,
		msoBevelDivot = 10,
		msoBevelRiblet = 11,
		msoBevelHardEdge = 12,
		msoBevelArtDeco = 13,
	}

    /// <summary>
    /// Custom or built-in document property collection; indexing takes a name or a 1-based number
    /// as a VARIANT. Here: the workbook's custom properties, kept in ClosedXML's CustomProperties.
    /// </summary>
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

    /// <summary>
    /// Value is the default member, so it is read and written as the property itself.
    /// </summary>
    [DefaultMember("Value")]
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

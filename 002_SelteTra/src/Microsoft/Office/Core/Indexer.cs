using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
	/// <summary>
	/// Embedded COM type, declared by GUID and matched to the Office type library through
	/// TypeIdentifier; only the members this add-in calls are declared.
	/// </summary>
	[Guid("000C0304-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface CommandBar : _IMsoOleAccDispObj
	{
		/// <summary>
		/// DispIds must stay as in the Office type library, since late-bound calls dispatch by
		/// these numbers.
		/// </summary>
		[DispId(1610874885)]
		bool Enabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1610874885)]
			get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1610874885)]
			set;
		}

		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610874887)]
		CommandBarControl FindControl([In][Optional][MarshalAs(UnmanagedType.Struct)] object Type, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Id, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Tag, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Visible, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Recursive);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610874905)]
		void Reset();
	}

	[TypeIdentifier]
	[Guid("000C0308-0000-0000-C000-000000000046")]
	[ComImport]
	public interface CommandBarControl : _IMsoOleAccDispObj
	{
		[DispId(1610874890)]
		bool Enabled
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1610874890)]
			get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1610874890)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610874913)]
		void Reset();
	}
	
	/// <summary>
	/// RGB is the default member, DispId 0, so reading the object itself gives the colour value.
	/// </summary>
	[DefaultMember("RGB")]
	[TypeIdentifier]
	[Guid("000C0312-0000-0000-C000-000000000046")]
	[ComImport]
	public interface ColorFormat : _IMsoDispObj
	{
		[DispId(0)]
		int RGB
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			set;
		}
	}

	[TypeIdentifier]
	[Guid("000C0314-0000-0000-C000-000000000046")]
	[ComImport]
	public interface FillFormat : _IMsoDispObj
	{
		[DispId(101)]
		ColorFormat ForeColor
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(101)]
			get;
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(101)]
			set;
		}
	}

	[TypeIdentifier]
	[Guid("000C039A-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Font2 : _IMsoDispObj
	{
		[DispId(2)]
		MsoTriState Bold
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			set;
		}
		
		[DispId(9)]
		float Size
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			get;
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			set;
		}

		[DispId(15)]
		FillFormat Fill
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			get;
		}
	}

	/// <summary>
	/// Values come from the Office type library; -2 is the mixed state returned for a selection
	/// with differing bevels.
	/// </summary>
	[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoBevelType")]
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
    /// as a VARIANT.
    /// </summary>
    [Guid("2DF8D04D-5BFA-101B-BDE5-00AA0044DE52")]
    [ComImport]
    [TypeIdentifier]
    public interface DocumentProperties : System.Collections.IEnumerable
    {
        [DispId(0)]
        DocumentProperty this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall)] [LCIDConversion(1)] get; }

        [DispId(4)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [LCIDConversion(5)]
        DocumentProperty Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] bool LinkToContent, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Value, [In, Optional, MarshalAs(UnmanagedType.Struct)] object LinkSource);
    }

    [Guid("2DF8D04E-5BFA-101B-BDE5-00AA0044DE52")]
    [ComImport]
    [DefaultMember("Value")]
    [TypeIdentifier]
    public interface DocumentProperty
    {
        /// <summary>
        /// Value is the default member, so it is read and written through DispId 0.
        /// </summary>
        [DispId(0)]
        object Value { [return: MarshalAs(UnmanagedType.Struct)][MethodImpl(MethodImplOptions.InternalCall)][LCIDConversion(0)] get; [param: In, MarshalAs(UnmanagedType.Struct)][MethodImpl(MethodImplOptions.InternalCall)][LCIDConversion(0)] set; }

        [DispId(3)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][LCIDConversion(0)] get; [param: In, MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][LCIDConversion(0)] set; }
    }

}

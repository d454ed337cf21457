/*
 * Holds small shared types for datasheet code: a delegate over IArea, a border struct with untyped
 * values, enums for update kinds, datasheet and field states and styles, and a struct grouping a
 * RealValueArea.Formats choice with exponent, precision and display switches.
 */
using System.Runtime.InteropServices.ComTypes;

namespace LorriNor
{
	internal delegate void AreaAction(IArea area);

	public struct BorderProperty
	{
		public object Color;

		public object LineStyle;

		public object Weight;
	}

	internal enum DSUpdateType
	{
		DataField,
		UnitField,
		Annotation
	}

	internal enum DatasheetStatus
	{
		/// <summary>
		/// The status values are set explicitly from 0 to 4, so their integer form stays the same
		/// even if members are reordered.
		/// </summary>
		DS_NEW = 0,
		CURRENT = 1,
		SUBMITTED = 2,
		CHECKED = 3,
		ISSUED = 4
	}

	internal enum FieldStatus
	{
		Lock,
		Secure,
		Holds,
		Derived,
		Markup,
		Modified,
		Underline,
		Border
	}

	internal enum FieldStyle
	{
		Bold,
		Italic,
		Underline
	}

	internal struct FormatDescriptor
	{
		public RealValueArea.Formats format;

		public int exponent;

		public int precision;

		public bool showDescriptiveText;

		public bool showPlusSign;

		public bool showPrecision;

		public bool showExponent;
	}
}

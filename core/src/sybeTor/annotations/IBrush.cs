/*
 * Describes how a highlighter paints: a named color with intensity and thickness, drawn as a
 * brush, pen or underline.
 */
using System;
using System.Runtime.Serialization;
using core.talleVia.graphics;

namespace core.sybeTor.annotations
{
	/// <summary>
	/// The data contract attributes make BrushType serialize by member name, so renaming a member
	/// changes stored data.
	/// </summary>
	[DataContract]
	public enum BrushType {
		[EnumMember]Brush,
		[EnumMember]Pen,
		[EnumMember]Underline
	};
    public interface IBrush
    {
        Int64 Intensity { get; set; }
        string Name { get; set; }
        IColor Color { get; set; }
        BrushType BrushType { get; set; }
        int Thickness { get; set; }
     }
}

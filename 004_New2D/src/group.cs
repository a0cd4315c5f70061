using System;
using System.Collections.Generic;
using System.Drawing;
using Meta;

namespace New2D
{
    // This abstract class is the superclass for group, paintedGroup,
    // and inkedGroup.

    public abstract class GroupBase : Picture
    {
	/// <summary>
	/// Children draw in array order, so later entries paint over earlier ones.
	/// </summary>
	public Picture[] pictures;

	public override Interval Measure(PointF dir)
	{
	    Picture[] pictureArray = this.pictures;
	    // An empty group measures as the point interval at zero, which puts its bounding box at
	    // the origin.
	    if (pictureArray.Length == 0) return new Interval(0, 0);
	    // Seeding with the first child, not an empty interval, keeps the origin out of the union
	    // when no child touches it.
	    Interval interval = pictureArray[0].Measure(dir);
	    for (int i = 1; i < pictureArray.Length; i++)
		interval.Union(pictureArray[i].Measure(dir));
	    return interval;
	}

	public override void Render(Graphics g, Pen p, Brush b) {
	    for(int i = 0; i < this.pictures.Length; i++) {
	        Picture picture = this.pictures[i];
		// The pen and brush pass straight through, so a child draws with whatever style the
		// nearest enclosing Ink or Paint supplied.
		picture.Render(g, p, b);
	    }
	}
    }

    // This is a class for pictures consisting of several pictures
    // rendered on top of one another in the order specified.  The
    // constructor takes a single array of pictures.

    public class Group : GroupBase
    {
	public Group(Picture[] picturesArg) { this.pictures = picturesArg; }
    }

    // This primitive procedure creates a group of pictures from component parts.
    
    public class PrimitiveProcedureGroup : ApplyInterfaceProcedure
    {
	public PrimitiveProcedureGroup(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("component-pictures"), Symbol.Intern("...")};
	    return arglist; } }

	public override string Documentation { get {
	    return "A picture consisting of all the component-pictures overlaid on one another."; } }

	public override Object Apply(Object[] componentPictures)
	{
	    Picture[] pictures = new Picture[componentPictures.Length];
	    // CopyTo throws when an element is not a Picture, so non-picture arguments fail here
	    // rather than at render time.
	    componentPictures.CopyTo(pictures, 0);

	    return new Group(pictures);
	}
    }

    // This picture primitive groups its children together and
    // renders them with its own brush.

    public class PaintedGroup : GroupBase
    {
	public Brush brush;

	public PaintedGroup(Brush brushArg, Picture[] picturesArg)
	{
	    this.brush = brushArg; 
	    this.pictures = picturesArg;
	}

	public override void Render(Graphics g, Pen p, Brush b)
	{
	    // The group's brush replaces the inherited one, while the pen still comes from outside, so
	    // Paint and Ink nest independently.
	    base.Render(g, p, this.brush);
	}
    }
    

    // This primitive procedure creates a group of pictures from a and a list of other pictures.
    //
    // The Paint primitive renders all of its children using the brush
    // or foreground color passed as the first argument.

    public class PrimitiveProcedurePaint : ApplyInterfaceProcedure
    {
	public PrimitiveProcedurePaint(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("color/brush"), Symbol.Intern("pictures"), Symbol.Intern("...")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Groups pictures and fills them with the specified brush."; } }

	public override Object Apply(Object[] brushAndPictures)
	{
	    // Index 0 is the style; a call with no arguments at all makes this length -1 and throws.
	    Picture[] pictures = new Picture[brushAndPictures.Length - 1];
            Object brush = brushAndPictures[0];
            System.Array.Copy(brushAndPictures, 1, pictures, 0, pictures.Length);

	    Brush realBrush = null;

	    // A null brush yields a group whose boxes and ellipses are drawn unfilled.
	    if (brush == null)
		realBrush = null;            
	    else if (brush is Brush)
		realBrush = (Brush) brush;
	    else if (brush is Color)
		realBrush = new SolidBrush((Color) brush);
	    else if (brush is String)
		realBrush = new SolidBrush(Color.FromName((String) brush));
	    else if (brush is Symbol)
		realBrush = new SolidBrush(Color.FromName(((Symbol) brush).name));
	    else
		throw new Exception("First argument must be a brush, color, or color name");

	    return new PaintedGroup(realBrush, pictures);
	}
    }

    // This picture primitive groups its children together and
    // renders them with its own pen.

    public class InkedGroup : GroupBase
    {
	public Pen pen;

	public InkedGroup(Pen penArg, Picture[] picturesArg)
	{
	    this.pen = penArg; 
	    this.pictures = picturesArg;
	}

	public override void Render(Graphics g, Pen p, Brush b)
	{
	    // Only the pen is overridden; a null pen stops children that check for it from outlining.
	    base.Render(g, this.pen, b);
	}
    }
    

    // This primitive procedure creates a group of pictures from a and a list of other pictures.
    //
    // The Ink primitive renders all of its children using the pen
    // or foreground color passed as the first argument.  The name
    // references that the color vocabulary familiar color ink
    // markers, which are used either for lining or shading things.

    public class PrimitiveProcedureInk : ApplyInterfaceProcedure
    {
	public PrimitiveProcedureInk(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("color/pen"), Symbol.Intern("pictures"), Symbol.Intern("...")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Group pictures and inks their outlines with the specified pen."; } }

	public override Object Apply(Object[] penAndPictures)
	{
	    Picture[] pictures = new Picture[penAndPictures.Length - 1];
            Object pen = penAndPictures[0];
            System.Array.Copy(penAndPictures, 1, pictures, 0, pictures.Length);

	    Pen realPen = null;

	    // Numbers fall through to the exception; only pens, colours and colour names are accepted.
	    if (pen == null)
		realPen = null;            
	    else if (pen is Pen)
		realPen = (Pen) pen;
	    else if (pen is Color)
		realPen = new Pen((Color) pen, 1.0f);
	    else if (pen is String)
		realPen = new Pen(Color.FromName((String) pen), 1.0f);
	    else if (pen is Symbol)
		realPen = new Pen(Color.FromName(((Symbol) pen).name), 1.0f);
	    else
		throw new Exception("First argument must be a pen, color, or color name");

	    return new InkedGroup(realPen, pictures);
	}
    }
}

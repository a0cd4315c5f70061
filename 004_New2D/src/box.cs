using System;
using System.Drawing;
using Meta;

namespace New2D
{
    // This class is a very simple subclass of Picture that represents
    // a rectangle picture element.  The constructor takes a
    // Rectangle object; the Render method explains how to display
    // itself using the standard graphics primitives, and the Measure
    // method computes the appropriate bounds.

    public class Box : Picture
    {
	public Rectangle rectangle;
	public Box(Rectangle rectangleArg) { this.rectangle = rectangleArg; }

	public override Interval Measure(PointF dir)
	{
	    Rectangle r = this.rectangle;
	    // Projecting all four corners lets the measure stay correct for any direction, including
	    // the rotated ones a RotatedGroup asks for.
	    Interval interval = Interval.ProjectionInterval(new PointF(r.Left, r.Top), dir);
	    interval.ExtendProjection(new PointF(r.Right, r.Top), dir);
	    interval.ExtendProjection(new PointF(r.Right, r.Bottom), dir);
	    interval.ExtendProjection(new PointF(r.Left, r.Bottom), dir);
	    return interval;
	}

	// Create a rectangle from the specification given.  The
	// rectangle is constructed centered at the origin, unless one
	// of the corners is of class PointF, in which case the sign
	// of the other corner determines which direction the box will
	// go from the center position.  If either corner is a point,
	// then the other one must be, too.

	public static Rectangle RectangleFromSpec(object corner1, object corner2)
	{
	    if (corner1 is PointF)
	    {
		if (corner2 is PointF) // Both arguments are Points
		{
		    PointF pF1 = (PointF) corner1;
		    PointF pF2 = (PointF) corner2;
		    // Corners may come in any order; Min picks the top-left and Abs the size, so the
		    // result never has negative width or height.
		    return new Rectangle((int) Math.Min(pF1.X, pF2.X),
					 (int) Math.Min(pF1.Y, pF2.Y),
					 (int) Math.Abs(pF1.X - pF2.X),
					 (int) Math.Abs(pF1.Y - pF2.Y));
		}
		else if (corner2 is Point) // Mixed Point and PointF
		{
		    PointF pF1 = (PointF) corner1;
		    Point p2 = (Point) corner2;
		    return new Rectangle((int) Math.Min(pF1.X, p2.X),
					 (int) Math.Min(pF1.Y, p2.Y),
					 (int) Math.Abs(pF1.X - p2.X),
					 (int) Math.Abs(pF1.Y - p2.Y));
		}
		else throw new Exception("Arguments must be points or width and height");
	    }
	    else if (corner1 is Point)
	    {
		if (corner2 is PointF) // Mixed Point and PointF
		{
		    Point p1 = (Point) corner1;
		    PointF pF2 = (PointF) corner2;
		    return new Rectangle((int) Math.Min(p1.X, pF2.X),
					 (int) Math.Min(p1.Y, pF2.Y),
					 (int) Math.Abs(p1.X - pF2.X),
					 (int) Math.Abs(p1.Y - pF2.Y));
		}
		else if (corner2 is Point) // Two ints
		{
		    Point p1 = (Point) corner1;
		    Point p2 = (Point) corner2;
		    return new Rectangle(Math.Min(p1.X, p2.X),
					 Math.Min(p1.Y, p2.Y),
					 Math.Abs(p1.X - p2.X),
					 Math.Abs(p1.Y - p2.Y));
		}
		else throw new Exception("Arguments must be points or width and height");
	    }
	    else if (Meta.Utilities.IsNumber(corner1) && Meta.Utilities.IsNumber(corner2))
	    {
		// Integer halving rounds toward zero: a width of 5 gives a left edge of -2 and a right
		// edge of 3.
		int width = Convert.ToInt32(corner1);
		int height = Convert.ToInt32(corner2);
		return new Rectangle(-width / 2, -height / 2, width, height);
	    }
	    else throw new Exception("Arguments must be points or width and height");
	}
	
	// Create a RectangleF from the specification given.  The
	// rectangle is constructed centered at the origin, unless one
	// of the corners is of class PointF, in which case the sign
	// of the other corner determines which direction the box will
	// go from the center position.  If either corner is a point,
	// then the other one must be, too.

	public static RectangleF RectangleFFromSpec(object corner1, object corner2)
	{
	    if (corner1 is PointF)
	    {
		if (corner2 is PointF) // Both arguments are Points
		{
		    PointF pF1 = (PointF) corner1;
		    PointF pF2 = (PointF) corner2;
		    // The int casts snap float corners to whole units in the same way as
		    // RectangleFromSpec, even though the result is a RectangleF.
		    return new RectangleF((float) ((int) Math.Min(pF1.X, pF2.X)),
					  (float) ((int) Math.Min(pF1.Y, pF2.Y)),
					  (float) ((int) Math.Abs(pF1.X - pF2.X)),
					  (float) ((int) Math.Abs(pF1.Y - pF2.Y)));
		}
		else if (corner2 is Point) // Mixed Point and PointF
		{
		    PointF pF1 = (PointF) corner1;
		    Point p2 = (Point) corner2;
		    return new RectangleF((float) ((int) Math.Min(pF1.X, p2.X)),
					  (float) ((int) Math.Min(pF1.Y, p2.Y)),
					  (float) ((int) Math.Abs(pF1.X - p2.X)),
					  (float) ((int) Math.Abs(pF1.Y - p2.Y)));
		}
		else throw new Exception("Arguments must be points or width and height");
	    }
	    else if (corner1 is Point)
	    {
		if (corner2 is PointF) // Mixed Point and PointF
		{
		    Point p1 = (Point) corner1;
		    PointF pF2 = (PointF) corner2;
		    return new RectangleF((float) ((int) Math.Min(p1.X, pF2.X)),
					  (float) ((int) Math.Min(p1.Y, pF2.Y)),
					  (float) ((int) Math.Abs(p1.X - pF2.X)),
					  (float) ((int) Math.Abs(p1.Y - pF2.Y)));
		}
		else if (corner2 is Point) // Two ints
		{
		    Point p1 = (Point) corner1;
		    Point p2 = (Point) corner2;
		    return new RectangleF(Math.Min(p1.X, p2.X),
					  Math.Min(p1.Y, p2.Y),
					  Math.Abs(p1.X - p2.X),
					  Math.Abs(p1.Y - p2.Y));
		}
		else throw new Exception("Arguments must be points or width and height");
	    }
	    else if (Meta.Utilities.IsNumber(corner1) && Meta.Utilities.IsNumber(corner2))
	    {
		float width = Convert.ToSingle(corner1);
		float height = Convert.ToSingle(corner2);
		// Unlike the integer version, this centres exactly: a width of 5 spans -2.5 to 2.5.
		return new RectangleF((float) (-0.5 * width), (float) (-0.5 * height), width, height);
	    }
	    else throw new Exception("Arguments must be points or width and height");
	}
	
	// Draw the box
	public override void Render(Graphics g, Pen p, Brush b) {
	    // The fill is drawn first so the outline stays visible on top of it.
	    if(b != null)
		g.FillRectangle(b, this.rectangle);
	    if(p != null)
		g.DrawRectangle(p, this.rectangle);
	}
    }

    // This primitive procedure creates a rectangle picture as either
    // a filled or unfilled object with the appropriate border.
    
    public class PrimitiveProcedureBox : CallInterfaceProcedure
    {
	public PrimitiveProcedureBox(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("width/corner1"), Symbol.Intern("height/corner2")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Makes a picture consisting of a single box."; } }

	public override Object Call(Object widthSLcorner1_arg, Object heightSLcorner2_arg)
	{
	    Object corner1 = widthSLcorner1_arg;
	    Object corner2 = heightSLcorner2_arg;
	    // The integer rectangle means fractional sizes are truncated for boxes but not for the
	    // width/height form of ellipses.
	    return new Box(Box.RectangleFromSpec(corner1, corner2));
	}
    }
}

using System;
using System.Drawing;
using Meta;

namespace New2D
{
    // This class is a very simple subclass of Picture that represents
    // a line segment picture element.  The constructor takes two
    // PointF's corresponding to the beginning and ending of the
    // segment; the Render method explains how to display itself using
    // the standard graphics primitives, and the Measure method
    // computes the appropriate bounds.

    public class Line : Picture
    {
	public PointF start;
	public PointF end;

	public Line(PointF startArg, PointF endArg) { this.start = startArg; this.end = endArg; }

	public override Interval Measure(PointF dir)
	{
	    // A segment's extent in any direction comes from its two endpoints alone.
	    Interval interval = Interval.ProjectionInterval(this.start, dir);
	    interval.ExtendProjection(this.end, dir);
	    return interval;
	}
      
	// Here's how to draw a line segment:
	public override void Render(Graphics g, Pen p, Brush b) => g.DrawLine(p, this.start, this.end);
    }


    // This primitive procedure creates a Line object for 2D drawing.
    
    public class PrimitiveProcedureLine : CallInterfaceProcedure
    {
	public PrimitiveProcedureLine(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("start"), Symbol.Intern("end")};
	    return arglist; } }

	public override string Documentation { get {
	    return "A picture consisting of a single line."; } }

	public override Object Call(Object start_arg, Object end_arg)
	{
	    Object start = start_arg;
	    Object end = end_arg;

	    // These are direct casts, so a Point or number argument throws InvalidCastException
	    // instead of being converted.
	    return new Line((PointF) start, (PointF) end);
	}
    }
}

using System;
using System.Drawing;
using Meta;

namespace New2D
{
    // This class is a very simple subclass of Picture that represents
    // an ellipse picture element.  The constructor takes a RectangleF
    // object; the Render method explains how to display itself using
    // the standard graphics primitives, and the Measure method
    // computes the appropriate bounds.

    public class Ellipse : Picture
    {
	public RectangleF rectangle;
	public Ellipse(RectangleF rectangleArg) { this.rectangle = rectangleArg; }

	/// <summary>
	/// The corners of the bounding rectangle give a box around the ellipse, which can be wider than
	/// the curve itself in diagonal directions.
	/// </summary>
	public override Interval Measure(PointF dir)
	{
	    RectangleF r = this.rectangle;
	    Interval interval = Interval.ProjectionInterval(new PointF(r.Left, r.Top), dir);
	    interval.ExtendProjection(new PointF(r.Right, r.Top), dir);
	    interval.ExtendProjection(new PointF(r.Right, r.Bottom), dir);
	    interval.ExtendProjection(new PointF(r.Left, r.Bottom), dir);
	    return interval;
	}

	// Draw the ellipse
	public override void Render(Graphics g, Pen p, Brush b) {
	    // The fill is drawn first so the outline stays visible on top of it.
	    if(b != null)
		g.FillEllipse(b, this.rectangle);
	    if(p != null)
		g.DrawEllipse(p, this.rectangle);
	}
    }

    // This primitive procedure creates an ellipse picture as either
    // a filled or unfilled object with the appropriate border.
    
    public class PrimitiveProcedureEllipse : CallInterfaceProcedure
    {
	public PrimitiveProcedureEllipse(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("width/corner1"), Symbol.Intern("height/corner2")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns a picture consisting of a single ellipse"; } }

	public override Object Call(Object widthSLcorner1_arg, Object heightSLcorner2_arg)
	{
	    Object corner1 = widthSLcorner1_arg;
	    Object corner2 = heightSLcorner2_arg;
	    return new Ellipse(Box.RectangleFFromSpec(corner1, corner2));
	}
    }
}

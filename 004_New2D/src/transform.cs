/*
 * Defines three picture groups that wrap child pictures in a translation, rotation or scale, plus
 * the primitives that build them from an argument list whose first element is the transform and
 * whose rest are the pictures. Each group renders by saving the graphics state with
 * BeginContainer, applying its transform, letting GroupBase render the children and restoring with
 * EndContainer, so siblings are unaffected. Each group also overrides Measure so BoundingBox
 * reflects the transform without drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Meta;

namespace New2D
{
    public class TranslatedGroup : GroupBase
    {
	public PointF translation;
	/// <summary>
	/// When non-null, this procedure is called with no arguments at each Render and its result
	/// replaces translation; when null, translation is used.
	/// </summary>
	public Procedure procedure;

	public TranslatedGroup(PointF translationArg, Procedure procedureArg, Picture[] picturesArg)
	{
	    this.translation = translationArg; 
	    this.procedure = procedureArg;
	    this.pictures = picturesArg;
	}

	public override Interval Measure(PointF dir)
	{
	    Interval interval = base.Measure(dir);
	    // A translation moves every point by the same vector, so both ends of the children's
	    // interval shift by its projection onto dir: children spanning [0, 10] along (1, 0) with
	    // translation (5, 2) measure [5, 15]. Only the translation field is read here, and it is
	    // (0, 0) for procedure-driven groups.
	    float projection = Interval.Project(this.translation, dir);
	    return new Interval((float) (interval.min + projection),
				(float) (interval.max + projection));
	}

	public override void Render(Graphics g, Pen p, Brush b) {
	    // Tell the graphics context that we're going to do a local translation
	    GraphicsContainer savedContext = g.BeginContainer();
	    PointF actualTranslation;

	    if (this.procedure == null) 
		actualTranslation = this.translation;
	    else
		actualTranslation = Meta.PointFVectorSpace.ToPointF(this.procedure.TracedCall(), "translate");

	    // The shift is prepended to the existing transform, so it happens in the parent's local
	    // coordinates; inside a scaled group it is scaled too.
	    g.TranslateTransform(actualTranslation.X, actualTranslation.Y);

	    // Render children
	    base.Render(g, p, b);

	    // Restore the graphics context's translation
	    g.EndContainer(savedContext);
	}
    }

    public class PrimitiveProcedureTranslate : ApplyInterfaceProcedure
    {
	public PrimitiveProcedureTranslate(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("point"), Symbol.Intern("pictures"), Symbol.Intern("...")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Groups pictures and translates them so the origin is at the specified point."; } }

	public override Object Apply(Object[] pointAndPictures)
	{
	    // All but the first argument become the children; Array.Copy casts each to Picture and
	    // throws if one is not, and an empty argument array fails when allocating length -1.
	    Picture[] pictures = new Picture[pointAndPictures.Length - 1];
            Object point = pointAndPictures[0];
            System.Array.Copy(pointAndPictures, 1, pictures, 0, pictures.Length);

	    // A Procedure is stored unevaluated with a zero fixed offset; any other value is converted
	    // to a PointF once, here.
	    if (point is Procedure)
		return new TranslatedGroup(new PointF(0, 0), (Procedure) point, pictures);
	    else
		return new TranslatedGroup(Meta.PointFVectorSpace.ToPointF(point, "translate"),
					   null,
					   pictures);
	}
    }

    public class RotatedGroup : GroupBase
    {
	public float angle;

	public RotatedGroup(float angleArg, Picture[] picturesArg)
	{
	    this.angle = angleArg; 
	    this.pictures = picturesArg;
	}

	public override Interval Measure(PointF dir)
	{
	    // Rotating the picture to the right means rotating the coordinate system to the left

	    float angleInRadians = (float) (Math.PI / 180 * this.angle);
	    float cosine = (float) Math.Cos(angleInRadians);
	    float sine = (float) Math.Sin(angleInRadians);

	    // Projecting a child point p after rotation onto dir equals projecting p onto dir rotated
	    // the other way; at 90 degrees dir (1, 0) becomes (0, -1), so a child point (0, 10), drawn
	    // at (-10, 0), measures -10 horizontally.
	    return base.Measure(new PointF((float) (cosine * dir.X + sine * dir.Y),
					   (float) (cosine * dir.Y - sine * dir.X)));
	}

	public override void Render(Graphics g, Pen p, Brush b) {
	    // Tell the graphics context that we're going to do a local rotation
	    GraphicsContainer savedContext = g.BeginContainer();
	    g.RotateTransform(this.angle);

	    base.Render(g, p, b);

	    // Restore the graphics context's rotation
	    g.EndContainer(savedContext);
	}
    }

    public class PrimitiveProcedureRotate : ApplyInterfaceProcedure
    {
	public PrimitiveProcedureRotate(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("angle"), Symbol.Intern("pictures"), Symbol.Intern("...")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Groups pictures and rotates them clockwise angle degress about the origin."; } }

	public override Object Apply(Object[] angleAndPictures)
	{
	    Picture[] pictures = new Picture[angleAndPictures.Length - 1];
            System.Array.Copy(angleAndPictures, 1, pictures, 0, pictures.Length);

	    // Only the first argument is converted to a float angle in degrees; the rest must be
	    // pictures.
	    return new RotatedGroup(System.Convert.ToSingle(angleAndPictures[0]), pictures);
	}
    }

    public class ScaledGroup : GroupBase
    {
	public float xScale;
	public float yScale;

	public ScaledGroup(float xScaleArg, float yScaleArg, Picture[] picturesArg)
	{
	    this.xScale = xScaleArg; 
	    this.yScale = yScaleArg; 
	    this.pictures = picturesArg;
	}

	public override Interval Measure(PointF dir)
	{
	    // A point p of the children lies at (xScale·p.X, yScale·p.Y), whose projection onto dir is
	    // p's projection onto (xScale·dir.X, yScale·dir.Y); this holds for every direction.
	    return base.Measure(new PointF(this.xScale * dir.X, this.yScale * dir.Y));
	}

	public override void Render(Graphics g, Pen p, Brush b) {
	    // Tell the graphics context that we're going to do a local scaling transformation
	    GraphicsContainer savedContext = g.BeginContainer();
	    // Scale factors act about the local origin; a negative factor mirrors the children and
	    // zero collapses them.
	    g.ScaleTransform(this.xScale, this.yScale);

	    base.Render(g, p, b);

	    // Restore the graphics context's transformation
	    g.EndContainer(savedContext);
	}
    }

    public class PrimitiveProcedureScale : ApplyInterfaceProcedure
    {
	public PrimitiveProcedureScale(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("scale-factor"), Symbol.Intern("pictures"), Symbol.Intern("...")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Groups pictures and grows or shrinks them about the origin."; } }

	public override Object Apply(Object[] scaleAndPictures)
	{
	    Picture[] pictures = new Picture[scaleAndPictures.Length - 1];
            System.Array.Copy(scaleAndPictures, 1, pictures, 0, pictures.Length);

	    object scale = scaleAndPictures[0];
	    // A Point or PointF gives separate x and y factors, so (2, 1) stretches only horizontally;
	    // any other value is converted to one uniform float factor, so 3 becomes (3, 3).
	    if (scale is Point) {
		Point p = (Point) scale;
		return new ScaledGroup(p.X, p.Y, pictures);
	    } else if (scale is PointF) {
		PointF p = (PointF) scale;
		return new ScaledGroup(p.X, p.Y, pictures);
	    } else {
		float f = System.Convert.ToSingle(scale);
		return new ScaledGroup(f, f, pictures);
	    }
	}
    }
}

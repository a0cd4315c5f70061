using System;
using System.Drawing;
using Meta;

namespace New2D
{
    // This class is a very simple subclass of Picture that represents
    // an image picture element.  The constructor takes a Bitmap
    // object and a RectangleF that defines the area on the graphics
    // context that the image should be associated with

    public class ImagePicture : Picture
    {
	public Image image;
	public RectangleF rectangle;
	public ImagePicture(Image imageArg, RectangleF rectangleArg) {
	    this.image = imageArg;
	    this.rectangle = rectangleArg;
	}

	public override Interval Measure(PointF dir)
	{
	    RectangleF r = this.rectangle;
	    Interval interval = Interval.ProjectionInterval(new PointF(r.Left, r.Top), dir);
	    interval.ExtendProjection(new PointF(r.Right, r.Top), dir);
	    interval.ExtendProjection(new PointF(r.Right, r.Bottom), dir);
	    interval.ExtendProjection(new PointF(r.Left, r.Bottom), dir);
	    return interval;
	}

	// Draw the image
	public override void Render(Graphics g, Pen p, Brush b) => g.DrawImage(image, rectangle);
    }

    // This primitive procedure creates an image picture object from a Bitmap.
    
    public class PrimitiveProcedureImage : CallInterfaceProcedure
    {
	public PrimitiveProcedureImage(Object nameArg) { name = nameArg; }

	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("bitmap-or-filename")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the specified image file as a picture"; } }

	public override Object Call(Object bitmapOrFilename_arg)
	{
	    Object bitmapOrFilename = bitmapOrFilename_arg;
	    // Any argument that is not a Bitmap is cast to String, so other values throw instead of
	    // loading a file.
	    Bitmap bitmap = bitmapOrFilename is Bitmap ? (Bitmap) bitmapOrFilename : new Bitmap((String) bitmapOrFilename);
	    // The picture takes the image's pixel size with its top-left corner at the origin.
	    return new ImagePicture(bitmap,
				    new RectangleF(0, 0,
						   bitmap.Size.Width,
						   bitmap.Size.Height));
	}
    }
}

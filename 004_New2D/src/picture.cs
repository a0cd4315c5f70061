using System;
using System.Drawing;
using System.Drawing.Imaging;
using Meta;

namespace New2D
{
    // Picture is the main class of the New2D graphics package.
    // Every picture object has a bounding box and a Render method,
    // although it won't do much unless there are subclasses that
    // do actual rendering.

    public abstract class Picture : IRichWriteable
    {
	// Bounding box caching
	RectangleF cachedBoundingBox;
	/// <summary>
	/// Set on the first BoundingBox read and never cleared, so a picture whose fields change later
	/// keeps reporting its first box.
	/// </summary>
	bool bboxCachedP;

	/// <summary>
	/// Callers may rely on this box to size a rendering, so an override must cover everything
	/// Render draws.
	/// </summary>
	public virtual RectangleF BoundingBox {
	    get {
		// Return cached if possible
		if (bboxCachedP) return cachedBoundingBox;

		// Now measure the width and height of the primitive in
		// the (1, 0) and (0, 1) directions to get a bouding box.

		Interval horizontalExtent = this.Measure(new PointF(1, 0));
		// Two projections suffice because an axis-aligned box is fixed by the extents along x and
		// y alone.
		Interval verticalExtent = this.Measure(new PointF(0, 1));
		RectangleF r = new RectangleF(horizontalExtent.min,
					      verticalExtent.min,
					      horizontalExtent.Size,
					      verticalExtent.Size);
	    
		// Cache the result
		this.cachedBoundingBox = r;
		// A TranslatedGroup driven by a procedure still measures at its stored offset, so caching
		// the box loses nothing for it.
		this.bboxCachedP = true;
		return r;
	    }
	}

	// The Measure method reports the extend of a primitive in a
	// specified direction.  It is used to compute the BoundingBox
	// property.  Each picture primitive has to know how to return
	// its extend for any unit vector (by taking the dot product)
	// against each of its points.

	public virtual Interval Measure(PointF direction) => new Interval(0, 0); // Default to something empty

	// The Render method actually draws the picture primitive into
	// the supplied graphics context, using the supplied line and
	// brush style specifications.  It doesn't have to handle
	// translation or scaling: that's done by the graphics context
	// itself.
      
	public virtual void Render(Graphics g, Pen p, Brush b) {
	    // Subclasses that draw nothing inherit this; a null pen or brush is never touched here.
	    g = g; return;  // Default to drawing nothing, happily
	}


	// PictureToBitmap creates a new Bitmap image of the Picture, and 
	// returns it.

	public Bitmap PictureToBitmap(Color background)
	{
	    // Create a rectangle with the same size as the primitive
	    RectangleF b = this.BoundingBox;

	    // Create a new bitmap with at least one pixel in each direction
	    Bitmap bitmap = new Bitmap(((int) Math.Max(1, Math.Ceiling(b.Width)))+1,
				       ((int) Math.Max(1, Math.Ceiling(b.Height)))+1);
	
	    // Attach a graphics object to the new bitmap
	    Graphics myGraphics = Graphics.FromImage(bitmap);

	    // Clear the bitmap
	    myGraphics.Clear(background);

	    // Translate the graphics context so the origin is where the
	    // primitive needs it to be
	    myGraphics.TranslateTransform(-b.Left, -b.Top);
	
            // Use a default black pen and transparent brush for drawing
	    using (Pen pen = new Pen(Color.FromName("Black"), 1.0F))
		Render(myGraphics, pen, null);

	    // Return the new image to the caller
	    myGraphics.Dispose();
	    // The caller owns the returned bitmap and must dispose it, as RichWrite does after writing
	    // it.
	    return bitmap;
	}

	void IRichWriteable.RichWrite(SomewhatRichTextWriter w) {
	    // Rendering on the writer's background colour makes the unpainted margin blend into the
	    // output.
	    Bitmap image = PictureToBitmap(w.GetBackColor());
	    w.Write(image);
	    image.Dispose();
	}

	// Returns a Windows metafile rendering of the picture.
	public Image ToMetafile()
	{
	    // The transparent bitmap serves only as a device context that gives the metafile its
	    // reference resolution.
	    Bitmap bitmap = PictureToBitmap(Color.FromArgb(0, 0, 0, 0));
	    Graphics g = Graphics.FromImage(bitmap);
            IntPtr hdc = g.GetHdc();
	    // The 0..100 frame is fixed and does not follow the bounding box.
	    Metafile m = new Metafile(hdc, new Rectangle(0, 0, 100, 100));
	    Graphics mg = Graphics.FromImage(m);
            // No translation is applied here, so the picture lands at its own coordinates rather
            // than at the bounding-box corner as in PictureToBitmap.
            using (Pen pen = new Pen(Color.FromName("Black"), 1.0F))
                Render(mg, pen, null);
            mg.Dispose();
            // The hdc has to be released before the Graphics that lent it is disposed.
            g.ReleaseHdc(hdc);
            g.Dispose();
            bitmap.Dispose();

	    return m;
	}

    }

    // A Picture primitive that reports its bounding box to the calling program
    public class PrimitiveProcedureBoundingBox : CallInterfaceProcedure
    {
	public PrimitiveProcedureBoundingBox(Object nameArg) { name = nameArg; }
	
	public override object[] Arglist { get {
	    object[] arglist = {Symbol.Intern("picture")};
	    return arglist; } }

	public override string Documentation { get {
	    return "Returns the smallest rectangle that contains the entire picture"; } }

	public override Object Call(Object picture_arg)
	{
	    // The type check comes first so a user gets an argument error naming "picture" rather than
	    // a cast failure.
	    if (!(picture_arg is Picture))
		throw new ArgumentTypeException("picture", picture_arg, typeof(Picture));

	    Picture picture = (Picture) picture_arg;

	    return picture.BoundingBox;
	}
    }

}

/*
 * Checks the New2D graphics builtins through the evaluator: shapes are built by evaluating
 * commands, then measured with bounding-box and width or printed. Printing goes through a
 * TupleWriter into ImageKeeper, which captures each image instead of showing it. Printed returns
 * that single image so the tests can check its pixels.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using Meta;
using New2D;
using Xunit;
using static Tests.LanguageTests;

namespace Tests
{
public class GraphicsTests
  {
  /// <summary>
  /// Start has to run before GraphicObjects.Initialize, as the comment on Start explains; this
  /// static constructor runs once, before the first test of this class.
  /// </summary>
  static GraphicsTests()
    {
    Start();
    GraphicObjects.Initialize();
    }

  /// <summary>
  /// Keeps the images written to it, as the Listener's window shows them.
  /// </summary>
  class ImageKeeper : SomewhatRichTextWriter
    {
    public ArrayList images = new ArrayList();
    public override Encoding Encoding { get { return Encoding.UTF8; } }
    /// <summary>
    /// Keeps a copy of each image as a new Bitmap, which Printed then casts back to Bitmap.
    /// </summary>
    public override void Write(Image i) { images.Add(new Bitmap(i)); }
    public override void UnindentEndOfBuffer() {}
    public override Graphics CreateGraphics() { return null; }
    public override Color GetBackColor() { return Color.White; }
    }

  static Bitmap Printed(object value)
    {
    ImageKeeper w = new ImageKeeper();
    new TupleWriter(w).WriteTuple(value);
    // Assert.Single fails unless printing the value produced exactly one image.
    return (Bitmap) Assert.Single(w.images);
    }

  /// <summary>
  /// A pixel counts as ink when all three channels are below 128, so any dark color passes, not
  /// only black.
  /// </summary>
  static bool Inked(Color c) { return c.R < 128 && c.G < 128 && c.B < 128; }

  [Fact]
  public void BoxHasItsBoundingBox()
    {
    RectangleF r = (RectangleF) Eval("[bounding-box [box 20 10]]");
    // [box 20 10] is centered on the origin: width 20 and height 10 give left -10 and top -5.
    Assert.Equal(new RectangleF(-10, -5, 20, 10), r);
    }

  [Fact]
  public void GroupIsPrintedAsAnImageWithInkOnlyWhereTheShapesAre()
    {
    Bitmap b = Printed(Eval("[group [box [point 0 0] [point 10 10]] [box [point 30 0] [point 40 10]]]"));
    // Columns 0 and 40 are the outer edges of the two boxes, so the image is expected to start at
    // the group's left edge. Column 20 lies in the gap, and 5,5 is inside the first box, which
    // stays white because the boxes are drawn as outlines.
    Assert.True(Inked(b.GetPixel(0, 5)));
    Assert.True(Inked(b.GetPixel(40, 5)));
    Assert.Equal(Color.White.ToArgb(), b.GetPixel(20, 5).ToArgb());
    Assert.Equal(Color.White.ToArgb(), b.GetPixel(5, 5).ToArgb());
    }

  [Fact]
  public void PaintFillsAndTranslateMoves()
    {
    Bitmap painted = Printed(Eval("[paint [color \"red\"] [box [point 0 0] [point 10 10]]]"));
    Assert.Equal(Color.Red.ToArgb(), painted.GetPixel(5, 5).ToArgb());
    RectangleF moved = (RectangleF) Eval("[bounding-box [translate [point 100 50] [box 20 10]]]");
    // Moving the box centered on 0,0 by 100,50 takes its corner from -10,-5 to 90,45.
    Assert.Equal(90, moved.Left, 1);
    Assert.Equal(45, moved.Top, 1);
    }

  [Fact]
  public void BitmapFromProcedureCallsTheLambdaForEachPixel()
    {
    Bitmap b = (Bitmap) Eval("[bitmap-from-procedure [x y → [color [× x 80] [× y 100] 0]] 4 3]");
    Assert.Equal(4, b.Width);
    Assert.Equal(3, b.Height);
    // Pixel 3,2 gives red 3 × 80 = 240 and green 2 × 100 = 200.
    Assert.Equal(Color.FromArgb(240, 200, 0).ToArgb(), b.GetPixel(3, 2).ToArgb());
    // At 0,2 the inner procedure gives red 0 and green 80; the map swaps the two channels, so red
    // becomes 80.
    Assert.Equal((byte) 80, Eval("[red [pixel [map-bitmap [c → [color [green c] [red c] 0]] [bitmap-from-procedure [x y → [color [× x 80] [× y 40] 0]] 2 3]] 0 2]]"));
    }

  [Fact]
  public void ScaledPictureMeasuresAlongASlantedDirection()
    {
    Assert.Equal(Convert.ToDouble(Eval("[width [rotate 30 [box 20 20]]]")), Convert.ToDouble(Eval("[width [rotate 30 [scale 2 [box 10 10]]]]")), 3);
    }

  [Fact]
  public void ValueNoiseRepeatsAlsoAtNegativeCoordinates()
    {
    Eval("[using \"New2D\"]");
    // The two x coordinates differ by 255, so the noise is expected to repeat after 255 units even
    // when x is negative.
    Assert.Equal(Eval("[Noise.Noise2D [point 251.5 2.25]]"), Eval("[Noise.Noise2D [point -3.5 2.25]]"));
    }

  [Fact]
  public void ShippedExampleLoads()
    {
    Eval("[load \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Examples", "Example.meta") + "\"]");
    // 1 + 4 + 9 = 14.
    Assert.Equal(14, Eval("[sum-of-squares [list 1 2 3]]"));
    }

  [Fact]
  public void WrongArgumentTypeIsReported()
    {
    ArgumentTypeException e = Assert.Throws<ArgumentTypeException>(() => Eval("[red 5]"));
    Assert.Equal("color-arg-0", e.ParamName);
    Assert.Throws<ArgumentTypeException>(() => Eval("[bitmap-from-procedure 1 4 3]"));
    }
  }
}

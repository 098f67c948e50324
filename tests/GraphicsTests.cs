/*
 * Checks drawing against the four vertices that the last quad leaves in Matrix3.target, in the
 * order top-left, top-right, bottom-left, bottom-right. The drawing tests cover placement by
 * centre or corner, scaling, stretching, rotation, colour, texture coordinates and full-screen
 * letterboxing. The other tests cover images made from files, characters and sizes, agreement
 * among Matrix3's products and in-place operations, and the screen correction matrix.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zenvatro.DXManager;

public class GraphicsTests
{
    /// <summary>The corners of the last quad drawn: left, top, right and bottom.</summary>
    static void AssertQuad(float left, float top, float right, float bottom)
    {
        Vertex[] quad = Matrix3.target;
        Assert.Equal(new[] { left, top, right, top, left, bottom, right, bottom },
            new[] { quad[0].X, quad[0].Y, quad[1].X, quad[1].Y, quad[2].X, quad[2].Y, quad[3].X, quad[3].Y });
    }

    [Fact]
    public void DrawingPlacesByCentreOrCornerWithTheGivenColour()
    {
        Devices.Start();
        DGImage image = new DGImage(Devices.Png(100, 50));
        DG.Clear(unchecked((int)0xFF000000));
        // A 22x22 piece centred at (100, 200) spans 89 to 111 and 189 to 211. Its texture corners
        // run from 10/100 = 0.1 and 20/50 = 0.4 to 32/100 = 0.32 and 42/50 = 0.84, and ARGB(128)
        // gives alpha 0x80 over white.
        DG.Draw2D(image, 10, 20, 22, 22, 100, 200, DG.ARGB(128));
        AssertQuad(89, 189, 111, 211);
        Assert.Equal(unchecked((int)0x80FFFFFF), Matrix3.target[3].Color);
        Assert.Equal(new[] { 0.1f, 0.4f, 0.32f, 0.84f }, new[] { Matrix3.target[0].Tu, Matrix3.target[0].Tv, Matrix3.target[3].Tu, Matrix3.target[3].Tv });
        // Scale 2 makes the piece 44x44 around the same centre.
        DG.Draw2D(image, 0, 0, 22, 22, 100, 200, 2.0f, 0, -1);
        AssertQuad(78, 178, 122, 222);
        // A 44x10 size stretches the piece to 78..122 by 195..205.
        DG.Draw2D(image, 0, 0, 22, 22, 100, 200, 44, 10, -1);
        AssertQuad(78, 195, 122, 205);
        // A quarter turn takes the corner (-10, -5) of the 20x10 piece to (5, -10), which lands at
        // (105, 190).
        DG.Draw2D(image, 0, 0, 20, 10, 100, 200, (float)(Math.PI / 2), -1);
        Assert.Equal(105, Matrix3.target[0].X, 3);
        Assert.Equal(190, Matrix3.target[0].Y, 3);
        // DrawS places by the top-left corner instead of the centre.
        DG.DrawS(image, 0, 0, 22, 22, 100, 200, -1);
        AssertQuad(100, 200, 122, 222);
        DG.DrawS(DG.ARGB(64, 0x123456), 5, 6, 30, 40);
        AssertQuad(5, 6, 35, 46);
        Assert.Equal(0x40123456, Matrix3.target[0].Color);
        DG.SetBlendMode(BlendMode.Add);
        DG.SetBlendMode(BlendMode.Nomal);
    }

    [Fact]
    public void FullScreenScalesAndCentresTheGame()
    {
        Devices.Start();
        DG.WindowMode = false;
        // The game's 640x480 is scaled by the smaller of the two ratios and centred in the space
        // left over.
        float scale = Math.Min(DG.ClientWidth / 640f, DG.ClientHeight / 480f);
        float x = (DG.ClientWidth - 640 * scale) / 2, y = (DG.ClientHeight - 480 * scale) / 2;
        Assert.Equal(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, DG.ClientWidth);
        DG.DrawS(-1, 0, 0, 640, 480);
        AssertQuad(x, y, x + 640 * scale, y + 480 * scale);
        DG.WindowMode = true;
        Assert.Equal(640, DG.ClientWidth);
        DG.DrawS(-1, 0, 0, 640, 480);
        AssertQuad(0, 0, 640, 480);
    }

    [Fact]
    public void ImagesComeFromFilesCharactersAndSizes()
    {
        Form form = Devices.Start();
        string path = Path.Combine(Devices.TempFolder(), "image.png");
        File.WriteAllBytes(path, Devices.Png(12, 7).ToArray());
        DGImage file = new DGImage(path);
        Assert.Equal(new[] { 12, 7 }, new[] { file.iW, file.iH });
        // A character's texture is twice the size it reports.
        DGImage.SetFont(FontFamily.GenericSansSerif.Name, FontStyle.Regular, true);
        DGImage edged = new DGImage('A', (byte)16);
        Assert.Equal(new[] { 16, 20 }, new[] { edged.iW, edged.iH });
        Assert.Equal(32, edged.Tex.GetLevelDescription(0).Width);
        DGImage.SetFont(FontFamily.GenericSansSerif.Name, FontStyle.Bold, false);
        DGImage plain = new DGImage('B', (byte)8);
        DG.Clear(unchecked((int)0xFF000000));
        DG.Draw2D(plain, 0, 0, 16, 20, 50, 50, 64, 80, -1);
        DG.Present();
        // The character is drawn white over the 64x80 area centred at (50, 50).
        using (Bitmap shot = new Bitmap(64, 80))
        {
            // The area's top-left is 50 - 32 = 18 and 50 - 40 = 10 in client coordinates, which is
            // where the capture begins.
            using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(form.PointToScreen(new Point(18, 10)), Point.Empty, shot.Size);
            // Passes if any captured pixel has red above 128.
            Assert.Contains(Enumerable.Range(0, 64 * 80), i => shot.GetPixel(i % 64, i / 64).R > 128);
        }
        DGImage empty = new DGImage(8, 4);
        Assert.Equal(new[] { 8, 4 }, new[] { empty.iW, empty.iH });
        file.Dispose();
        // A second Dispose does not throw.
        file.Dispose();
    }

    [Fact]
    public void MatrixProductsAgreeWithTheInPlaceOperations()
    {
        Matrix3 m = Matrix3.Rotation(0.5f) * Matrix3.Scaling(2, 3) * Matrix3.Translation(4, 5);
        Matrix3 byProduct = new Matrix3();
        // Multiply stores the product of its two arguments in the matrix; MultiplyTo, below,
        // multiplies the matrix by its argument in place.
        byProduct.Multiply(Matrix3.Rotation(0.5f) * Matrix3.Scaling(2, 3), Matrix3.Translation(4, 5));
        Assert.Equal(m, byProduct);
        Matrix3 inPlace = Matrix3.Identity();
        inPlace.Rotate(0.5f);
        inPlace.Scale(2, 3);
        inPlace.Translate(4, 5);
        Assert.True(inPlace.Equals((object)m));
        Matrix3 multiplied = Matrix3.Rotation(0.5f);
        multiplied.MultiplyTo(Matrix3.Scaling(2, 3));
        multiplied.MultiplyTo(Matrix3.Translation(4, 5));
        Assert.Equal(m, multiplied);
        // Row vectors: (1, 0) scaled by 2, moved by (4, 5).
        Matrix3 s = Matrix3.Scaling(2, 3) * Matrix3.Translation(4, 5);
        Assert.Equal(new[] { 2f, 0f, 0f, 3f, 4f, 5f }, new[] { s.R1C1, s.R1C2, s.R2C1, s.R2C2, s.R3C1, s.R3C2 });
        Assert.False(m.Equals(Matrix3.Identity()));
        Assert.False(m.Equals("matrix"));
        Assert.Equal("[ 2.000  0.000  0.000]\n[ 0.000  3.000  0.000]\n[ 4.000  5.000  1.000]", s.ToString());
    }

    [Fact]
    public void ScreenCorrectCentresOnTheLongerSide()
    {
        float x, y;
        Matrix3 m = new Matrix3();
        m.SetScreenCorrect(640, 480, 1920, 1080, out x, out y);
        // 1920/640 = 3 and 1080/480 = 2.25, so the scale is 2.25. Then 640 * 2.25 = 1440 leaves
        // 480 pixels, split as 240 on the left.
        Assert.Equal(new[] { 2.25f, 2.25f, 240f, 240f, 0f }, new[] { m.R1C1, m.R2C2, m.R3C1, x, y });
        m.SetScreenCorrect(640, 480, 800, 800, out x, out y);
        // For 800x800, the width ratio 1.25 is smaller than 800/480. Then 480 * 1.25 = 600 leaves
        // 200 pixels, so there are 100 above.
        Assert.Equal(new[] { 1.25f, 1.25f, 100f, 100f, 0f }, new[] { m.R1C1, m.R2C2, m.R3C2, y, x });
        m.SetScreenCorrect(640, 480, 1280, 960, out x, out y);
        // 1280x960 is exactly twice the size, so there is no offset.
        Assert.Equal(new[] { 2f, 0f, 0f, 0f, 0f }, new[] { m.R1C1, m.R3C1, m.R3C2, x, y });
    }
}

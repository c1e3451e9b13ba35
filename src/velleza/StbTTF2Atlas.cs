namespace velleza
{
public class StbTTF2Atlas : StbTrueType.Stbtt_output
{
    public static int blur;
    public Pixmap pixmap;
    public int offsetX;
    public int offsetY;

    public void Write(byte[] coverage, int w, int h)
    {
        if (blur > 0) {
            coverage = Blur(coverage, w, h, blur);
            w += blur * 2;
            h += blur * 2;
        }
        for (int y = 0; y < h; y++) {
            for (int x = 0; x < w; x++) {
                uint a = coverage[y * w + x];
                pixmap.SetPixel(offsetX + x, offsetY + y, a << 24 | 0xffffff);
            }
        }
        pixmap.MarkDirty(offsetX, offsetY, w, h);
    }

    private static byte[] Blur(byte[] src, int w, int h, int r)
    {
        int bw = w + r * 2, bh = h + r * 2, n = (r * 2 + 1) * (r * 2 + 1);
        var tmp = new int[bw * h];
        for (int y = 0; y < h; y++) {
            for (int x = 0; x < bw; x++) {
                for (int k = x - r * 2; k <= x; k++) {
                    if (k >= 0 && k < w) tmp[y * bw + x] += src[y * w + k];
                }
            }
        }
        var dst = new byte[bw * bh];
        for (int y = 0; y < bh; y++) {
            for (int x = 0; x < bw; x++) {
                int s = 0;
                for (int k = y - r * 2; k <= y; k++) {
                    if (k >= 0 && k < h) s += tmp[k * bw + x];
                }
                dst[y * bw + x] = (byte)(s / n);
            }
        }
        return dst;
    }
}
}

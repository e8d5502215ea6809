/*
 * Renders a model's nodes, shell elements, beam elements and supports as a flat wireframe picture
 * and returns it as PNG bytes, with a separate helper for the nodes' world-space extents.
 * RenderPng projects every node to two screen coordinates through the view chosen by ViewAxes,
 * fits the projected extents into the image, then paints onto a Canvas in a fixed order: shells
 * first, then beams, then support markers, so later items sit on top. Canvas keeps a top-down RGB
 * byte buffer; every drawing call clips pixel by pixel, so shapes running off the image are cut
 * rather than rejected. PngBytes then wraps that buffer in the signature and IHDR, IDAT and IEND
 * chunks, doing its own zlib framing, Adler-32 and CRC-32.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Chat
{
    /// <summary>
    /// A small dependency-free 3-D wireframe renderer for model previews.
    /// Draws the lines directly into a byte buffer and encodes a PNG with System.IO.Compression only, so it is
    /// headless and has no UI coupling.
    /// </summary>
    public static class ModelRenderer
    {
        /// <summary>Axis-aligned bounding box of the model's nodes (dx, dy, dz, all &gt;= 0).</summary>
        public static (double dx, double dy, double dz) BoundingBox(StructuralModel m)
        {
            // With no nodes the extents are zero. Otherwise the MaxValue/MinValue seeds are
            // replaced by the first node.
            if (m.Nodes.Count == 0) return (0, 0, 0);
            double xmin = double.MaxValue, ymin = double.MaxValue, zmin = double.MaxValue;
            double xmax = double.MinValue, ymax = double.MinValue, zmax = double.MinValue;
            foreach (Node node in m.Nodes)
            {
                Vector3 p = node.Position;
                xmin = Math.Min(xmin, p.X); xmax = Math.Max(xmax, p.X);
                ymin = Math.Min(ymin, p.Y); ymax = Math.Max(ymax, p.Y);
                zmin = Math.Min(zmin, p.Z); zmax = Math.Max(zmax, p.Z);
            }
            // Example: nodes with X of 0 and 6 give dx = 6 whatever their absolute position.
            return (xmax - xmin, ymax - ymin, zmax - zmin);
        }

        /// <summary>Encodes a wireframe PNG of the model from the given orthographic view.</summary>
        public static byte[] RenderPng(StructuralModel m, int width, int height, string view)
        {
            // The 64-pixel floor keeps the drawable area positive after the 26-pixel margin on
            // each side (64 - 52 = 12).
            width = Math.Max(64, width);
            height = Math.Max(64, height);
            var img = new Canvas(width, height, 248, 249, 250);
            // A model without nodes still yields a valid PNG of the plain background.
            if (m.Nodes.Count == 0) return img.PngBytes();

            // World coordinate axes feeding the two screen axes of each view.
            Func<Vector3, (double, double)> proj = ViewAxes(view);

            // Model extents in projected coordinates, fitted into the image with a margin.
            double xmin = double.MaxValue, xmax = double.MinValue, ymin = double.MaxValue, ymax = double.MinValue;
            foreach (Node node in m.Nodes)
            {
                var (px, py) = proj(node.Position);
                xmin = Math.Min(xmin, px); xmax = Math.Max(xmax, px);
                ymin = Math.Min(ymin, py); ymax = Math.Max(ymax, py);
            }
            // The 1e-9 floor prevents division by zero when every node projects onto one screen
            // line or point, such as a vertical column seen from the top.
            double spanX = Math.Max(1e-9, xmax - xmin), spanY = Math.Max(1e-9, ymax - ymin);
            double margin = 26;
            // Taking the smaller ratio keeps the aspect ratio. Example: a 500×300 image with spans
            // 10 by 2 gives min(448/10, 248/2) = 44.8.
            double scale = Math.Min((width - 2 * margin) / spanX, (height - 2 * margin) / spanY);
            // These offsets centre the scaled drawing. In the example above, oy = (300 - 89.6) / 2
            // = 105.2, so the short axis is centred vertically.
            double ox = (width - spanX * scale) / 2d, oy = (height - spanY * scale) / 2d;
            (int x, int y) ToScreen(Vector3 v)
            {
                var (px, py) = proj(v);
                int sx = (int)Math.Round(ox + (px - xmin) * scale);
                int sy = (int)Math.Round(height - (oy + (py - ymin) * scale)); // screen y is down, the model's is up
                return (sx, sy);
            }
            (int x, int y) NodeToScreen(Node n) => ToScreen(n.Position);

            // Shell elements: faint scanline-filled polygon with its outline.
            foreach (ShellElement shell in m.AreaElements.OfType<ShellElement>())
            {
                var pts = shell.Nodes.Select(NodeToScreen).ToArray();
                if (pts.Length < 3) continue;
                // The fill comes before the outline so the edges stay fully opaque over the
                // half-transparent face.
                img.FillPolygon(pts, 226, 231, 236, 0.5);
                for (int i = 0; i < pts.Length; i++)
                {
                    var (x0, y0) = pts[i];
                    var (x1, y1) = pts[(i + 1) % pts.Length];
                    img.Line(x0, y0, x1, y1, 176, 184, 194, 1);
                }
            }

            // Bar elements: blue lines; cables drawn red so they read as tension members, not bars.
            foreach (BeamElement beam in m.LineElements.OfType<BeamElement>())
            {
                var (x0, y0) = ToScreen(beam.Start.Position);
                var (x1, y1) = ToScreen(beam.End.Position);
                // Cables are drawn 1 pixel wide and every other beam type 2 pixels wide.
                if (beam.BeamType == BeamType.Cable)
                    img.Line(x0, y0, x1, y1, 201, 63, 63, 1);
                else
                    img.Line(x0, y0, x1, y1, 39, 74, 138, 2);
            }

            // Supports: a small dark square at the supported node.
            foreach (Support s in m.Supports)
            {
                var (sx, sy) = ToScreen(s.Node.Position);
                // The offset of -3 centres the 7×7 square on the node's pixel.
                img.FillRect(sx - 3, sy - 3, 7, 7, 70, 70, 70);
            }

            return img.PngBytes();
        }

        /// <summary>Two-axis projection for the named view; unknown/blank falls back to isometric.</summary>
        private static Func<Vector3, (double, double)> ViewAxes(string view)
        {
            // A null view counts as isometric. Whitespace and letter case in the input are
            // ignored. Any value that matches no case also falls through to isometric.
            switch ((view ?? ChatVocab.Iso).Trim().ToLowerInvariant())
            {
                case ChatVocab.Top:   return v => (v.X, v.Y);
                case ChatVocab.Front: return v => (v.X, v.Z);
                case ChatVocab.Side:  return v => (v.Y, v.Z);
                // Example: the point (1, 0, 0) maps to (1, 0.5) and (0, 0, 1) maps to (0, 1), so
                // height always moves straight up the screen.
                default:              return v => (v.X - v.Y, (v.X + v.Y) * 0.5 + v.Z);
            }
        }

        /// <summary>A dependency-free RGB byte canvas with line / rect / polygon drawing and a PNG encoder.</summary>
        private sealed class Canvas
        {
            private readonly int _w, _h;
            private readonly byte[] _px; // _w * _h * 3, row-major, top-down
            /// <summary>
            /// The CRC table is built lazily on the first Crc call and then shared by every canvas.
            /// </summary>
            private static uint[] _crc;

            public Canvas(int w, int h, byte r, byte g, byte b)
            {
                _w = w; _h = h;
                _px = new byte[w * h * 3];
                // The constructor fills the whole buffer with the background colour before any
                // drawing.
                for (int i = 0; i < _px.Length; i += 3) { _px[i] = r; _px[i + 1] = g; _px[i + 2] = b; }
            }

            private void Pixel(int x, int y, byte r, byte g, byte b)
            {
                // Writes outside the image are dropped, which is what lets Line, FillRect and
                // FillPolygon pass any coordinates.
                if (x < 0 || y < 0 || x >= _w || y >= _h) return;
                int i = (y * _w + x) * 3;
                _px[i] = r; _px[i + 1] = g; _px[i + 2] = b;
            }

            private void Blend(int x, int y, byte r, byte g, byte b, double a)
            {
                if (x < 0 || y < 0 || x >= _w || y >= _h) return;
                int i = (y * _w + x) * 3;
                // Example at a = 0.5: background 248 with fill 226 gives 237. The byte cast
                // truncates any fraction.
                _px[i]     = (byte)(_px[i]     * (1 - a) + r * a);
                _px[i + 1] = (byte)(_px[i + 1] * (1 - a) + g * a);
                _px[i + 2] = (byte)(_px[i + 2] * (1 - a) + b * a);
            }

            /// <summary>
            /// Draws a line with the given pixel width (a filled square footprint of side <paramref name="width"/> per Bresenham step).
            /// </summary>
            public void Line(int x0, int y0, int x1, int y1, byte r, byte g, byte b, int width)
            {
                // This is integer Bresenham; dy is stored negative so a single error term covers
                // every octant.
                int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0);
                int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
                int err = dx + dy;
                while (true)
                {
                    // The thick footprint grows right and down from the current point, so wide
                    // lines are offset rather than centred.
                    if (width <= 1)
                        Pixel(x0, y0, r, g, b);
                    else
                        for (int ox = 0; ox < width; ox++)
                        for (int oy = 0; oy < width; oy++)
                            Pixel(x0 + ox, y0 + oy, r, g, b);
                    // The loop ends only on the exact endpoint, which the sign steps always reach.
                    if (x0 == x1 && y0 == y1) break;
                    int e2 = 2 * err;
                    // A diagonal step can advance both x and y in the same iteration.
                    if (e2 >= dy) { err += dy; x0 += sx; }
                    if (e2 <= dx) { err += dx; y0 += sy; }
                }
            }

            public void FillRect(int x, int y, int w, int h, byte r, byte g, byte b)
            {
                for (int yy = y; yy < y + h; yy++)
                    for (int xx = x; xx < x + w; xx++)
                        Pixel(xx, yy, r, g, b);
            }

            /// <summary>Scanline fill of a simple polygon, blended with the given opacity.</summary>
            public void FillPolygon((int x, int y)[] pts, byte r, byte g, byte b, double opacity)
            {
                if (pts.Length < 3) return;
                // Scanlines are limited to rows inside the image.
                int minY = pts.Min(p => p.y), maxY = pts.Max(p => p.y);
                minY = Math.Max(minY, 0); maxY = Math.Min(maxY, _h - 1);
                var crossings = new List<int>();
                for (int yy = minY; yy <= maxY; yy++)
                {
                    crossings.Clear();
                    for (int i = 0; i < pts.Length; i++)
                    {
                        var (ax, ay) = pts[i];
                        var (bx, by) = pts[(i + 1) % pts.Length];
                        // This half-open test counts a vertex shared by two edges once and skips
                        // horizontal edges (ay == by fails both tests), so the division below
                        // never divides by zero.
                        if ((ay <= yy && by > yy) || (by <= yy && ay > yy))
                        {
                            double t = (yy - ay) / (double)(by - ay);
                            crossings.Add((int)Math.Round(ax + t * (bx - ax)));
                        }
                    }
                    // After sorting, crossings pair up as entry and exit spans, which gives an
                    // even-odd fill.
                    crossings.Sort();
                    for (int k = 0; k + 1 < crossings.Count; k += 2)
                        for (int xx = Math.Max(0, crossings[k]); xx <= Math.Min(_w - 1, crossings[k + 1]); xx++)
                            Blend(xx, yy, r, g, b, opacity);
                }
            }

            // --- PNG encoding: scanlines with filter byte 0, inside a zlib stream of deflate-compressed data.

            public byte[] PngBytes()
            {
                // Each PNG row is one filter-type byte followed by the row's width × 3 RGB bytes.
                byte[] raw = new byte[_h * (1 + _w * 3)];
                int o = 0;
                for (int y = 0; y < _h; y++)
                {
                    raw[o++] = 0; // no filter
                    Buffer.BlockCopy(_px, y * _w * 3, raw, o, _w * 3);
                    o += _w * 3;
                }

                using (var ms = new MemoryStream())
                {
                    // This is the fixed eight-byte PNG signature.
                    ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                    var ihdr = new byte[13];
                    Be32(ihdr, 0, (uint)_w);
                    Be32(ihdr, 4, (uint)_h);
                    // Bit depth 8 with colour type 2 means truecolour RGB. Compression, filter and
                    // interlace stay at zero from the new array.
                    ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
                    Chunk(ms, ChatVocab.IhdrType, ihdr);
                    Chunk(ms, ChatVocab.IdatType, Zlib(raw));
                    // PNG requires IHDR first and IEND last, with the image data in between.
                    Chunk(ms, ChatVocab.IendType, Array.Empty<byte>());
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// PNG stores integers big-endian, most significant byte first.
            /// </summary>
            private static void Be32(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

            private static void Chunk(Stream s, string type, byte[] data)
            {
                var len = new byte[4];
                Be32(len, 0, (uint)data.Length);
                s.Write(len, 0, 4);
                // Only the first four characters are used, each narrowed to one byte.
                var typeBytes = new byte[] { (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
                s.Write(typeBytes, 0, 4);
                s.Write(data, 0, data.Length);
                // The CRC covers the type and data bytes but not the length field.
                uint crc = Crc(typeBytes, data);
                var crcBytes = new byte[4];
                Be32(crcBytes, 0, crc);
                s.Write(crcBytes, 0, 4);
            }

            private static byte[] Zlib(byte[] raw)
            {
                using (var ms = new MemoryStream())
                {
                    // DeflateStream emits raw deflate, so the zlib header here and the Adler-32
                    // trailer below are added by hand.
                    ms.WriteByte(0x78); ms.WriteByte(0x9C); // zlib header (deflate, default window, no dict)
                    // The deflate stream must be disposed before the trailer is written so that
                    // all compressed data is flushed; leaveOpen keeps ms usable afterwards.
                    using (var df = new DeflateStream(ms, CompressionLevel.Optimal, leaveOpen: true))
                        df.Write(raw, 0, raw.Length);
                    uint adler = Adler(raw);
                    var a = new byte[4];
                    Be32(a, 0, adler);
                    ms.Write(a, 0, 4);
                    return ms.ToArray();
                }
            }

            private static uint Adler(byte[] d)
            {
                uint a = 1, b = 0;
                // Adler-32 keeps two running sums modulo 65521, the largest prime below 65536, and
                // the checksum is computed over the uncompressed data.
                foreach (byte x in d) { a = (a + x) % 65521; b = (b + a) % 65521; }
                return (b << 16) | a;
            }

            private static uint Crc(byte[] a, byte[] b)
            {
                if (_crc == null)
                {
                    _crc = new uint[256];
                    for (uint n = 0; n < 256; n++)
                    {
                        uint c = n;
                        // This builds the standard reflected CRC-32 table one byte value at a
                        // time.
                        for (int k = 0; k < 8; k++) c = ((c & 1) != 0) ? 0xEDB88320U ^ (c >> 1) : (c >> 1);
                        _crc[n] = c;
                    }
                }
                // CRC-32 starts from all ones and inverts the final value.
                uint crc = 0xFFFFFFFFU;
                foreach (byte x in a) crc = _crc[(crc ^ x) & 0xFF] ^ (crc >> 8);
                foreach (byte x in b) crc = _crc[(crc ^ x) & 0xFF] ^ (crc >> 8);
                return crc ^ 0xFFFFFFFFU;
            }
        }
    }
}

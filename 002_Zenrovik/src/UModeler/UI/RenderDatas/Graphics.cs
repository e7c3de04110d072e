/*
 * Plots lines and elliptical rings pixel by pixel and hands every pixel to OnPixelSet with its
 * coverage: null for a pixel wholly covered, else an alpha from 1 to 255 where an edge passes
 * through it. Coordinates run right and down from the top-left corner.
 */
using System;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    public abstract class Graphics
    {
        /// <summary>
        /// The samples per pixel side used to measure how much of a pixel a ring covers.
        /// </summary>
        private const int samples = 4;

        protected abstract void OnPixelSet(double x, double y, double? a);

        /// <summary>
        /// Plots the line from (x0, y0) to (x1, y1), both ends included, one pixel wide.
        /// </summary>
        public void PlotLine(double x0, double y0, double x1, double y1)
        {
            int ax = (int)Math.Round(x0), ay = (int)Math.Round(y0);
            int bx = (int)Math.Round(x1), by = (int)Math.Round(y1);
            int dx = Math.Abs(bx - ax), sx = ax < bx ? 1 : -1;
            int dy = -Math.Abs(by - ay), sy = ay < by ? 1 : -1;
            int error = dx + dy;

            while (true)
            {
                this.OnPixelSet(ax, ay, null);
                if (ax == bx && ay == by)
                {
                    break;
                }

                int e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    ax += sx;
                }

                if (e2 <= dx)
                {
                    error += dx;
                    ay += sy;
                }
            }
        }

        /// <summary>
        /// Plots the ring of the ellipse that fits the rectangle from (x0, y0) to (x1, y1), widthX
        /// thick at its left and right and widthY thick at its top and bottom.
        /// </summary>
        public void PlotEllipseRectWidth2(double x0, double y0, double x1, double y1, double widthX, double widthY)
        {
            double cx = (x0 + x1) / 2, cy = (y0 + y1) / 2;
            double rx = Math.Abs(x1 - x0) / 2, ry = Math.Abs(y1 - y0) / 2;
            double innerX = rx - widthX, innerY = ry - widthY;

            for (int y = (int)Math.Floor(Math.Min(y0, y1)); y <= (int)Math.Ceiling(Math.Max(y0, y1)); y++)
            {
                for (int x = (int)Math.Floor(Math.Min(x0, x1)); x <= (int)Math.Ceiling(Math.Max(x0, x1)); x++)
                {
                    int covered = 0;
                    for (int sy = 0; sy < samples; sy++)
                    {
                        for (int sx = 0; sx < samples; sx++)
                        {
                            double px = x + (sx + 0.5) / samples - cx, py = y + (sy + 0.5) / samples - cy;
                            if (Inside(px, py, rx, ry) && !Inside(px, py, innerX, innerY))
                            {
                                covered++;
                            }
                        }
                    }

                    if (covered == samples * samples)
                    {
                        this.OnPixelSet(x, y, null);
                    }
                    else if (covered > 0)
                    {
                        this.OnPixelSet(x, y, 255d * covered / (samples * samples));
                    }
                }
            }
        }

        private static bool Inside(double x, double y, double rx, double ry)
        {
            return rx > 0 && ry > 0 && (x * x) / (rx * rx) + (y * y) / (ry * ry) <= 1;
        }
    }
}

using System.Collections.Generic;

namespace TelroZa.Core.Graphics
{
    /// <summary>
    /// One curve of a graph: its points in the order they were added, drawn in one colour against
    /// the left or right axis.
    /// </summary>
    public class GraphSeries : List<Point>
    {
        private readonly string name;
        private readonly BMColor color;
        private readonly YAxis axis;

        public bool Visible { get; set; }

        public GraphSeries(string name, BMColor color, bool visible, YAxis axis)
        {
            this.name = name;
            this.color = color;
            this.axis = axis;
            Visible = visible;
        }
    }

    /// <summary>
    /// One sample of a series. Tick is the tester tick it was taken at, where the caller keeps it.
    /// </summary>
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public ushort Tick { get; set; }

        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}

/*
 * Describes a chart with a left and a right Y axis, each with its own unit label, plus an X-axis
 * unit and a choice of named colours. Series are added through three AddSeries overloads: one
 * series, two, or any number through params.
 */
namespace TelroZa.Core.Graphics
{
    public enum YAxis
    {
        Left,
        Right
    }

    public enum BMColor
    {
        Black,
        Green,
        Yellow,
        Orange,
        Red,
        Blue,
        Lime,
        Cyan,
        Magenta,
        Purple
    }

    public interface IBMGraph
    {
        string UnitsLeft { get; set; }
        string UnitsRight { get; set; }
        string UnitsXAxis { get; set; }

        bool ScaleChanged { get; set; }

        /// <summary>
        /// Should be called once before adding series
        /// </summary>
        void Start();

        void AddSeries(GraphSeries series);

        void AddSeries(GraphSeries series1, GraphSeries series2);

        void AddSeries(params GraphSeries[] series);

        bool Redraw();

        bool Draw();
    }
}

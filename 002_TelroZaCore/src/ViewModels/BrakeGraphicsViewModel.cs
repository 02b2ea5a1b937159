/*
 * Plots live brake-test samples on a graph. The constructor registers either six series or three,
 * depending on the brake system, and subscribes to the realtime data event. Each sample goes
 * through UpdateChart: when a test starts, the series are cleared and the graph is restarted, and
 * while it runs, samples with positive brake force and a rising tick are added as points. The X
 * value is the sample's tick scaled by TickFactor.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Graphics;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;

namespace TelroZa.Core.ViewModels
{
    public class BrakeGraphicsViewModel : ViewModelBase
    {
        private IBMGraph Graph;
        private bool useEvaluationColors;
        private ICoreDispatcher coreDispatcher;
        /// <summary>
        /// The brake-force series use the left Y axis; the pressure and pedal series below use the
        /// right axis.
        /// </summary>
        public GraphSeries BFL { get; set; } = new GraphSeries("# " + LanguageManager.Translate("_Bf-BrakeForce _Left"), BMColor.Red, CoreControl.appControl.Settings.BFL, YAxis.Left );
        public GraphSeries BFR { get; set; } = new GraphSeries("# " + LanguageManager.Translate("_Bf-BrakeForce _Right"), BMColor.Lime, CoreControl.appControl.Settings.BFR, YAxis.Left );
        public GraphSeries PM { get; set; } = new GraphSeries("# Pm", BMColor.Cyan, CoreControl.appControl.Settings.Pm, YAxis.Right);
        public GraphSeries PX { get; set; } = new GraphSeries("# Px", BMColor.Orange, CoreControl.appControl.Settings.Px, YAxis.Right);
        public GraphSeries PY { get; set; } = new GraphSeries("# Pv", BMColor.Blue, CoreControl.appControl.Settings.Py, YAxis.Right);
        public GraphSeries Pedal { get; set; } = new GraphSeries("# " + LanguageManager.Translate("_Pf-PedalForce"), BMColor.Magenta, CoreControl.appControl.Settings.BFPedal, YAxis.Right);


        private Point origo = new Point(0, 0);


        private string getStringValue( int value )
        {
            // Negative values are shown as "---", e.g. -1 gives "---" and 12 gives "12".
            if (value < 0)
                return "---";
            return value.ToString();
        }


        /// <summary>
        /// Converts ticks to X values. It stays 0.1 unless the brake system is X200, which uses
        /// 0.005.
        /// </summary>
        double TickFactor = 0.1;

        public BrakeGraphicsViewModel( BraketestRealtime rtData, IBMGraph graph, ICoreDispatcher coreDispatcher)
        {

            this.Graph = graph;
            if (rtData.BrakeSystem == BrakeSystemIdentifier.X200)
            {
                // X200 shows all six series. Otherwise the three pressure series are hidden and
                // not added to the graph, though AddData still fills them.
                graph.AddSeries(new GraphSeries[] { this.BFL, this.BFR, this.PM, this.PX, this.PY, this.Pedal });
                TickFactor = 0.005;
            }
            else
            {
                this.PM.Visible = false;
                this.PX.Visible = false;
                this.PY.Visible = false;
                graph.AddSeries(new GraphSeries[] { this.BFL, this.BFR, this.Pedal });
            }
            this.coreDispatcher = coreDispatcher;
            rtData.OnBrakeTestData += new OnBrakeTestDataEvent(OnBrakeTestData);
        }


        private void OnBrakeTestData(BraketestRealtime braketestRealtime)
        {
            if (this.Graph != null)
            {
                UpdateChart(braketestRealtime);
            }
        }

        private void Clear()
        {
            foreach (var series in new GraphSeries [] { this.BFL, this.BFR, this.PM, this.PX, this.PY, this.Pedal} )
            {
                series.Clear();
            }
        }

        int count = 0;
        int datacount = 0;
        int oldtick = 0;
        bool running = false;
        int counter = 0;

        private System.DateTime lastUpdate = System.DateTime.MinValue;

        private void UpdateChart(BraketestRealtime braketestRealtime)
        {
            if (braketestRealtime == null)
                return;

            if (braketestRealtime.IsRunning())
            {
                // Only the change from stopped to running clears old points and resets the tick
                // tracking, so a second test starts on an empty graph.
                if (!running)
                {
                    Clear();
                    datacount = 0;
                    oldtick = 0;
                    this.Graph.Start();
                }
                running = true;
            }
            else
            {
                    running = false;
            }

            if (running)
            {

                // A sample is plotted only when the two brake forces add up to more than zero and
                // its tick is above the last plotted one; this drops repeated and older samples.
                if (braketestRealtime.BfL+ braketestRealtime.BfR > 0)
                if (braketestRealtime.Tick > oldtick )
                    {
                        // The product is cut to an integer, e.g. tick 205 × 0.1 = 20.5 gives 20.
                        int time = (int) (braketestRealtime.Tick*TickFactor);
                        counter = time;
                        oldtick = braketestRealtime.Tick;
                        datacount++;
                        this.AddData(braketestRealtime);
                        
                    }
            }
        }

        private void AddData(BraketestRealtime braketestRealtime)
        {

            // Brake forces are divided by 100, e.g. BfL_NoScale 1234 plots as 12.34; with
            // TickFactor 0.005, tick 400 gives X = 2.0. The pressure and pedal values are plotted
            // unscaled.
            BFL.Add(new Point() { X = braketestRealtime.Tick*TickFactor, Y = braketestRealtime.BfL_NoScale / 100d });
            BFR.Add(new Point() { X = braketestRealtime.Tick*TickFactor, Y = braketestRealtime.BfR_NoScale / 100d });
            PM.Add (new Point() { X = braketestRealtime.Tick*TickFactor, Y = braketestRealtime.P1_NoScale });
            PX.Add (new Point() { X = braketestRealtime.Tick*TickFactor, Y = braketestRealtime.P2_NoScale });
            PY.Add (new Point() { X = braketestRealtime.Tick*TickFactor, Y = braketestRealtime.P3_NoScale });
            Pedal.Add(new Point() { X = braketestRealtime.Tick*TickFactor, Y = braketestRealtime.Pedal_force_NoScale });

        }

    }
}

/*
 * Turns real-time suspension test frames into per-side graph series and display values. The
 * constructor subscribes onSuspensionData to the realtime source. Each frame with a newer Tick, or
 * the first frame after the left motor switches on, flows through UpdateChart into
 * DisplayRealTimeDataST. While a side's sampling bit in Status2 is set, that side's weight samples
 * are added to a list, reduced to a windowed-minimum percentage of the static weight, plotted and
 * summed. Once the bit clears, the side's adhesion and average percentage are fixed and the
 * left/right differences are derived. Each int result uses -1 for "no value", which the string
 * properties show as "---".
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using TelroZa.Core.Graphics;
using Xamarin.Forms;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.AppControl;
using TelroZa.Core.Models;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Enums;

namespace TelroZa.Core.ViewModels
{
    public class SuspensionViewModel : ViewModelBase
    {

        //SS graph
        private IBMGraph Graph = null;
        private bool useEvaluationColors = false;
        /// <summary>
        /// One plotted series per side; each sampling frame adds two points to it, and
        /// ClearSSLeft/ClearSSRight empty it.
        /// </summary>
        GraphSeries SuspGraphSeriesLeft = new GraphSeries("# Susp Left", BMColor.Red, true, YAxis.Left);
        GraphSeries SuspGraphSeriesRight = new GraphSeries("# Susp Right", BMColor.Blue, true, YAxis.Left);
        double xScale = 1, PScale = 1, BFScale = 1;
        Graphics.Point origo = new Graphics.Point(0, 0);
        bool scaleChanged { get; set; } = true;
        DateTime lastUpdate = DateTime.MinValue;
        /// <summary>
        /// Raw weight samples of the current run, one list per side. Their Count selects the window
        /// in MPGetMinConstructGraph and caps the averaging at 260 samples. A list is emptied only
        /// when a new run starts on that side.
        /// </summary>
        List<double> FDataListLeft = new List<double>();
        List<double> FDataListRight = new List<double>();
        /// <summary>
        /// Working averages of the plotted percentages, -1 until computed. They are copied to the
        /// displayed stEffLeft2/stEffRight2 only once the side is marked done.
        /// </summary>
        int stEffLeft = -1, stEffRight = -1;
        double refEusamaLeft = 40;
        double refEusamaRight = 40;
        double refEusamaDiff = 20;
        
        ICoreDispatcher coreDispatcher;

        int count = 0;
        int oldTick = 0;
        int datacount = 0;
        int maxBF;
        int maxP;
        bool running = false;

        bool shiftToSuspensionPageDone = false;
        /// <summary>
        /// Set once a side's adhesion reading is accepted. It blocks re-evaluation of that side and
        /// gates the displayed averages and differences until ClearSSLeft/ClearSSRight resets it.
        /// </summary>
        bool leftDone = false;
        bool rightDone = false;
        /// <summary>
        /// Running sums of the percentages added while a list holds at most 260 samples; divided by
        /// the sample count to give stEffLeft/stEffRight.
        /// </summary>
        int leftTEff = 0;
        int rightTEff = 0;
        int adheLeft = 0;
        int adheRight = 0;
        /// <summary>
        /// Set when a side has no static weight, lacks tick or weight while sampling, or has just
        /// been evaluated. The next sampling frame then resets that side before adding samples, and
        /// evaluation of the side is skipped while the flag is set.
        /// </summary>
        bool NewStartLeft = false;
        bool NewStartRight = false;



        /// <summary>
        /// Registers both series with the graph and resets every display value to -1 before
        /// subscribing, so the first frame starts from an empty state.
        /// </summary>
        public SuspensionViewModel(BraketestRealtime rtData, IBMGraph graph, ICoreDispatcher coreDispatcher)
        {

            Graph = graph;

            //Add graph series to chart
            graph.AddSeries(SuspGraphSeriesLeft, SuspGraphSeriesRight);

            this.coreDispatcher = coreDispatcher;

            Clear();

            rtData.OnSuspensionData += onSuspensionData;
        }


        /// <summary>
        /// Leaves Graph and the dispatcher unset and subscribes to nothing, so only the initial
        /// "---" display values are available.
        /// </summary>
        public SuspensionViewModel()
        {
            //Initiate to default values
            Clear();
        }

        //Event
        private void onSuspensionData(BraketestRealtime brakeTestRealTimeClone)
        {
            // The motor flags are copied before the Graph check, so they update even without a
            // graph. Setting SuspensionMotorLeft to true resets oldTick and sets newstart, which
            // the check below relies on.
            SuspensionMotorLeft = brakeTestRealTimeClone.SuspensionMotorLeft;
            SuspensionMotorRight = brakeTestRealTimeClone.SuspensionMotorRight;

            if (Graph == null)
            {
                return;
            }

            // Only frames whose Tick is greater than the last processed one are handled, so
            // repeated or older frames are dropped. newstart forces one frame through after a
            // motor start even if its Tick is not greater, for example a Tick of 0 after oldTick
            // was reset to 0.
            if (brakeTestRealTimeClone.Tick > oldTick || newstart)
            {
                newstart = false;
                oldTick = brakeTestRealTimeClone.Tick;
                
                UpdateChart(brakeTestRealTimeClone);
            }
        }
    
        private void Clear()
        {
            ClearSSLeft();
            ClearSSRight();
        }
        
        private void Draw()
        {
            Task.Delay(150).ContinueWith(taskResult =>
            {
                coreDispatcher.BeginInvoke(()=> {
                    Graph.Draw();
                });
            });
        }
        private void UpdateChart(BraketestRealtime brakeTestRealtimeClone)
        {
            if (brakeTestRealtimeClone == null)
                return;
            // A running-to-stopped transition (running was true, IsRunning() is now false) clears
            // both sides and resets tick tracking and scales once; further stopped frames leave
            // the state alone. The frame is displayed in either case.
            if (!brakeTestRealtimeClone.IsRunning())
            {
                if (running)
                {
                    Clear();
                    datacount = 0;
                    oldTick = 0;
                    PScale = 1;
                    BFScale = 1;
                }
                running = false;
            }
            else
            {
                running = true;
            }

            DisplayRealTimeDataST(brakeTestRealtimeClone);
        }

        private bool suspensionMotorLeft;
        public bool SuspensionMotorLeft
        {
            get => suspensionMotorLeft;
            set
            {
                // SetProperty returns true only on an actual change, so the reset happens once
                // when the left motor switches on, not on every frame that reports it on.
                if(SetProperty(ref suspensionMotorLeft, value))
                {
                    if (suspensionMotorLeft)
                    {
                        Clear();
                        oldTick = 0;
                        Graph.ScaleChanged = true;
                        newstart = true;
                    }
                }
            }
        }

        bool newstart = false;

        private bool suspensionMotorRight;
        public bool SuspensionMotorRight
        {
            get => suspensionMotorRight;
            set
            {
                SetProperty(ref suspensionMotorRight, value);
            }
        }

        /// <summary>
        /// Also resets adhesionDiff and stEffDiff, which depend on both sides, so clearing either
        /// side blanks the differences.
        /// </summary>
        public void ClearSSLeft()
        {
            weightLeft = -1;
            adhesionLeft = -1;
            adhesionDiff = -1;
            stEffLeft2 = -1;
            stEffDiff = -1;
            stEffLeft = -1;
            SuspGraphSeriesLeft.Clear();
            leftDone = false;
            adheLeft = 0;
        }

        public void ClearSSRight()
        {
            weightRight = -1;
            adhesionRight = -1;
            adhesionDiff = -1;
            stEffRight2 = -1;
            stEffDiff = -1;
            stEffRight = -1;
            SuspGraphSeriesRight.Clear();
            rightDone = false;
            adheRight = 0;
        }

        private void StLimitsSetCurrent(int AxleWeight)
        {
            refEusamaLeft = 40;
            refEusamaDiff = 20;
        }

        /// <summary>
        /// Returns the smallest value, rounded to int, in list[index-4..index+4] clipped to the
        /// list bounds. Callers pass Count-4, so the window covers the last eight samples at most.
        /// For example, with Count 20 it scans indices 12 to 19, and with Count 3 it scans indices
        /// 0 to 2.
        /// </summary>
        private int MPGetMinConstructGraph(int index, List<double> list)
        {
            int first = index - 4;
            if (first < 0)
                first = 0;

            int last = index + 4;
            if (last > list.Count - 1)
                last = list.Count - 1;

            // This is both the starting value and the upper bound of the result: if every sample
            // in the window is at least 30000, 30000 is returned.
            int min = 30000;
            for (int i = first; i <= last; i++)
            {
                int value = Convert.ToInt32(list[i]);
                if (value < min)
                    min = value;
            }
            return min;
        }

        public void DisplayRealTimeDataST(BraketestRealtime braketestRealtime)
        {
            // 65535 in a static weight field marks that side as having no reading, so the side is
            // cleared and flagged for a fresh start. Any other value is shown as that side's
            // weight.
            if (braketestRealtime.Sus_static_left != 65535)
            {
                weightLeft = braketestRealtime.Sus_static_left;
            }
            else
            {
                ClearSSLeft();
                NewStartLeft = true;
            }

            if (braketestRealtime.Sus_static_right != 65535)
            {
                weightRight = braketestRealtime.Sus_static_right;
            }
            else
            {
                ClearSSRight();
                NewStartRight = true;
            }

            if ((braketestRealtime.Sus_static_right == 65535 || !NewStartRight)
                && (braketestRealtime.Sus_static_left == 65535 || !NewStartLeft))
            {
                shiftToSuspensionPageDone = false;
            }

            int minValue, percent;
            // When (Status2 & 4) is non-zero the left side is sampled. The right side is processed
            // only in the else branch, so no right-side work happens in a frame where that bit is
            // set.
            if ((braketestRealtime.Status2 & 4) > 0)
            {
                // Samples are taken only with a positive tick and a positive static weight, which
                // also keeps the percentage division below from dividing by zero; otherwise the
                // left side is flagged for a fresh start.
                if (braketestRealtime.Sus_time_tick > 0 && braketestRealtime.Sus_static_left > 0)
                {
                    // This is the first sampling frame of a run. Clear resets both sides' values
                    // and series, not just the left; then the left list and both sums are emptied
                    // and the graph is told to rescale.
                    if (NewStartLeft)
                    {
                        Clear();
                        NewStartLeft = false;
                        leftTEff = 0;
                        rightTEff = 0;
                        FDataListLeft.Clear();
                        StLimitsSetCurrent(braketestRealtime.Sus_static_left + braketestRealtime.Sus_static_right);
                        scaleChanged = true;
                        Graph.ScaleChanged = true;
                    }

                    // Each frame contributes two samples, Weight_left and then Weight_right,
                    // placed half a tick apart on the X axis; both go into the left list while the
                    // left side is sampled.
                    FDataListLeft.Add(braketestRealtime.Weight_left);
                    minValue = MPGetMinConstructGraph(FDataListLeft.Count - 4, FDataListLeft);
                    // Integer percentage of the static weight; for example, a window minimum of
                    // 300 with Sus_static_left 500 gives 60.
                    percent = minValue * 100 / braketestRealtime.Sus_static_left;
                    // X = (tick - 0.5 - 200) / -8 here and (tick + 0.5 - 200) / -8 for the second
                    // sample, floored at 0, so X grows as Sus_time_tick falls. Tick 120 gives
                    // 10.0625 and 9.9375; ticks of 200 and above give values at or near 0.
                    SuspGraphSeriesLeft.Add(new Graphics.Point { X = Math.Max((braketestRealtime.Sus_time_tick - 0.5 - 200) / -8, 0d), Y = percent, Tick = braketestRealtime.Sus_time_tick });
                    // Only samples added while the list holds 260 or fewer entries count toward
                    // the average; later samples are still plotted.
                    if (FDataListLeft.Count <= 260)
                        leftTEff += percent;

                    FDataListLeft.Add(braketestRealtime.Weight_right);
                    minValue = MPGetMinConstructGraph(FDataListLeft.Count - 4, FDataListLeft);
                    percent = minValue * 100 / braketestRealtime.Sus_static_left;
                    SuspGraphSeriesLeft.Add(new Graphics.Point { X = Math.Max((braketestRealtime.Sus_time_tick + 0.5 - 200) / -8, 0d), Y = percent, Tick = braketestRealtime.Sus_time_tick });
                    if (FDataListLeft.Count <= 260)
                        leftTEff += percent;
                }
                else
                {
                    NewStartLeft = true;
                }
            }
            else
            {
                // Left sampling has ended, so the left result is computed here, unless the side is
                // already done or a fresh start is pending.
                if (!leftDone && !NewStartLeft)
                {
                    adheLeft = 0;
                    if (braketestRealtime.Sus_static_left > 0)
                    {
                        try
                        {
                            // Adhesion is the dynamic reading as an integer percentage of the
                            // static weight, capped at 100; for example, Sus_left 230 with a
                            // static weight of 500 gives 46.
                            adheLeft = braketestRealtime.Sus_left * 100 / braketestRealtime.Sus_static_left;
                            if (adheLeft > 100)
                                adheLeft = 100;
                        }
                        catch
                        {
                            adheLeft = 0;
                        }
                    }

                    // The average divides the sum by the sample count, capped at 260 to match the
                    // samples summed. For example, 300 samples whose first 260 percentages total
                    // 15600 give 60.
                    if (FDataListLeft.Count > 0)
                    {
                        if (FDataListLeft.Count > 260)
                            stEffLeft = leftTEff / 260;
                        else
                            stEffLeft = leftTEff / FDataListLeft.Count;
                    }

                    // A Sus_left of 65535 leaves the side undone, so the computation repeats on
                    // the next frame. Any other value fixes the result, marks the side done and
                    // sets NewStartLeft, so the next sampling run starts afresh.
                    if (braketestRealtime.Sus_left == 65535)
                    {
                        adhesionLeft = -1;
                    }
                    else
                    {
                        NewStartLeft = leftDone = true;
                        adhesionLeft = adheLeft;
                    }
                }

                // The right side follows the same steps as the left using the (Status2 & 8) bit,
                // with one difference: a fresh start clears only the right series, list and sum
                // instead of calling Clear.
                if ((braketestRealtime.Status2 & 8) > 0)
                {
                    if (braketestRealtime.Sus_time_tick > 0 && braketestRealtime.Sus_static_right > 0)
                    {
                        if (NewStartRight)
                        {
                            SuspGraphSeriesRight.Clear();
                            NewStartRight = false;
                            rightTEff = 0;
                            stEffRight = -1;
                            FDataListRight.Clear();
                            scaleChanged = true;
                            Graph.ScaleChanged = true;
                        }

                        FDataListRight.Add(braketestRealtime.Weight_left);
                        minValue = MPGetMinConstructGraph(FDataListRight.Count - 4, FDataListRight);
                        percent = minValue * 100 / braketestRealtime.Sus_static_right;
                        SuspGraphSeriesRight.Add(new Graphics.Point { X = Math.Max((braketestRealtime.Sus_time_tick - 0.5 - 200) / -8, 0d), Y = percent, Tick = braketestRealtime.Sus_time_tick });
                        if (FDataListRight.Count <= 260)
                            rightTEff += percent;

                        FDataListRight.Add(braketestRealtime.Weight_right);
                        minValue = MPGetMinConstructGraph(FDataListRight.Count - 4, FDataListRight);
                        percent = minValue * 100 / braketestRealtime.Sus_static_right;
                        SuspGraphSeriesRight.Add(new Graphics.Point { X = Math.Max((braketestRealtime.Sus_time_tick + 0.5 - 200) / -8, 0d), Y = percent, Tick = braketestRealtime.Sus_time_tick });
                        if (FDataListRight.Count <= 260)
                            rightTEff += percent;
                    }
                    else
                    {
                        NewStartRight = true;
                    }
                }
                else if (!rightDone && !NewStartRight)
                {
                    adheRight = 0;
                    if (braketestRealtime.Sus_static_right > 0)
                    {
                        try
                        {
                            adheRight = braketestRealtime.Sus_right * 100 / braketestRealtime.Sus_static_right;
                            if (adheRight > 100)
                                adheRight = 100;
                        }
                        catch
                        {
                            adheRight = 0;
                        }
                    }

                    if (FDataListRight.Count > 0)
                    {
                        if (FDataListRight.Count > 260)
                            stEffRight = rightTEff / 260;
                        else
                            stEffRight = rightTEff / FDataListRight.Count;
                    }

                    if (braketestRealtime.Sus_right == 65535)
                    {
                        adhesionRight = -1;
                    }
                    else
                    {
                        NewStartRight = rightDone = true;
                        adhesionRight = adheRight;
                    }
                }

                // Adhesion difference as a percentage of the larger side, computed only when both
                // sides are done with positive values. For example, left 60 and right 45 give
                // 15*100/60 = 25.
                if (leftDone && rightDone && adheLeft > 0 && adheRight > 0)
                {
                    int diff = Math.Abs(adheRight - adheLeft) * 100;
                    diff /= Math.Max(adheRight, adheLeft);
                    adhesionDiff = diff > 100 ? -1 : diff;
                }
                else
                {
                    adhesionDiff = -1;
                }

                // Averages reach the display properties only after the side is done; until then
                // the display keeps its previous value or -1.
                if (stEffLeft > -1 && leftDone)
                    stEffLeft2 = stEffLeft;

                if (stEffRight > -1 && rightDone)
                    stEffRight2 = stEffRight;

                // The average difference is 100 minus the smaller side as a percentage of the
                // larger. For example, 60 and 45 give 100 - 4500/60 = 25. If both are 0, the
                // division throws and the catch shows -1.
                if (stEffLeft > -1 && stEffRight > -1 && leftDone && rightDone)
                {
                    try
                    {
                        int diff;
                        if (stEffLeft >= stEffRight)
                            diff = 100 - stEffRight * 100 / stEffLeft;
                        else
                            diff = 100 - stEffLeft * 100 / stEffRight;

                        stEffDiff = diff > 100 ? -1 : diff;
                    }
                    catch
                    {
                        stEffDiff = -1;
                    }
                }
            }
        }


        #region Properties
        /// <summary>
        /// Each int setter raises its change notification under the name of the matching formatted
        /// string property, so bindings to WeightLeft and the other string properties refresh when
        /// the number changes.
        /// </summary>
        private int _weightLeft;
        public int weightLeft
        {
            get => _weightLeft;
            set => SetProperty(ref _weightLeft, value, "WeightLeft");
        }

        public string WeightLeft => getStringValue(weightLeft, "kg");

        private int _weightRight;
        public int weightRight
        {
            get => _weightRight;
            set => SetProperty(ref _weightRight, value, "WeightRight");
        }
        public string WeightRight => getStringValue(weightRight, "kg");

        private int _adhesionLeft = -1;
        public int adhesionLeft
        {
            get => _adhesionLeft; 
            set => SetProperty(ref _adhesionLeft, value, "AdhesionLeft");
        }

        public string AdhesionLeft => getStringValue(adhesionLeft, "%");

        private int _adhesionRight = -1;
        public int adhesionRight
        {
            get => _adhesionRight;
            set => SetProperty(ref _adhesionRight, value, "AdhesionRight");
        }
        public string AdhesionRight => getStringValue(adhesionRight, "%");

        private int _adhesionDiff = -1;
        public int adhesionDiff
        {
            get => _adhesionDiff;
            set => SetProperty(ref _adhesionDiff, value, "AdhesionDiff");
        }

        public string AdhesionDiff => getStringValue(adhesionDiff, "%");


        private int _stEffLeft = -1;
        public int stEffLeft2
        {
            get => _stEffLeft; 
            set => SetProperty(ref _stEffLeft, value, "STEffLeft");
        }

        public string STEffLeft => getStringValue(stEffLeft2, "%");

        private int _stEffRight = -1;
        public int stEffRight2
        {
            get => _stEffRight;
            set => SetProperty(ref _stEffRight, value, "STEffRight");
        }
        public string STEffRight => getStringValue(stEffRight2, "%");

        private int _stEffDiff = -1;
        public int stEffDiff
        {
            get => _stEffDiff;
            set => SetProperty(ref _stEffDiff, value, "STEffDiff");
        }

        public string STEffDiff => getStringValue(stEffDiff, "%"); 

        /// <summary>
        /// Negative values, including the -1 "no value" marker, become "---". A unit, when given,
        /// is appended after a space: -1 with "%" gives "--- %", and 46 with "kg" gives "46 kg".
        /// </summary>
        private string getStringValue(int value, string unit = "")
        {
            string str;
            if (value < 0)
            {
                str = "---";
            }
            else
            {
                str = value.ToString();
            }

            if (unit != "")
                return $"{str} {unit}"; 
            return str;
        }
        #endregion
    }
}

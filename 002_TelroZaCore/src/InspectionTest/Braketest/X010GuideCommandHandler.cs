/*
 * Turns state changes of the X010 realtime data into the on-screen guide command list, and loads
 * the quick-command list from settings or sets the default guide commands. The constructor
 * subscribes to events on the realtime object. Each event handler either calls UpdateCommandGuide
 * or adds a command directly, and all of them rewrite rtX010.GuideCommands through AddCommand.
 * AxleStarts, RollersJustStopped and lastCommand persist between events. In MotMode they step the
 * operator through a left, right and both-sides roller sequence before printing is offered.
 * GetGuideCommandsAsIntList returns the same list as integers.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class X010GuideCommandHandler : BraketestGuideCommandHandler, IGuideCommandHandler
    {
        private X010RealtimeBase rtX010;
        /// <summary>
        /// Number of roller starts in the current MotMode sequence; print is offered after 3 starts
        /// when both sides are tested, otherwise after 2.
        /// </summary>
        private int AxleStarts = 0;
        /// <summary>
        /// When true, the next idle UpdateCommandGuide in MotMode advances the sequence one step.
        /// It is cleared after each step so repeated updates do not advance it again.
        /// </summary>
        private bool RollersJustStopped = true;
        /// <summary>
        /// Last roller command proposed in MotMode; CMD_NONE means no sequence is in progress and
        /// the next update starts at step one.
        /// </summary>
        private X010_IR lastCommand = X010_IR.CMD_NONE;
        public X010GuideCommandHandler(X010RealtimeBase realtimedata) : base(realtimedata)
        {
			rtX010 = realtimedata;
            rtX010.OnBraketestActiveChange += onBraketestActiveChange;
            rtX010.OnSuspensionActiveChange += UpdateCommandGuide;
            rtX010.OnAxleReset += onAxleReset;
            rtX010.OnSideslipChanged += onSideslip;
            rtX010.OnSuspensionChanged += onSuspension;
		}

        /// <summary>
        /// The flag is set while the test is running so that the update after the rollers stop
        /// moves the sequence forward.
        /// </summary>
        private void onBraketestActiveChange(bool active)
        {
            if (active && rtX010.BTRunning)
            {
                RollersJustStopped = true;
            }
            UpdateCommandGuide();
        }

        private void onSuspensionActiveChange(bool active)
        {
        }

        /// <summary>
        /// A reset only matters while a sequence is in progress; otherwise the current guide list
        /// is left untouched.
        /// </summary>
        private void onAxleReset(int axle)
        {
            if(lastCommand != X010_IR.CMD_NONE)
            { 
                AxleStarts = 0;
                lastCommand = X010_IR.CMD_NONE;
                UpdateCommandGuide();
            }
        }

        /// <summary>
        /// Clearing lastCommand makes the next guide update restart the sequence at step one with
        /// AxleStarts set to 1.
        /// </summary>
        private void onSideslip(short value)
        {
            lastCommand = X010_IR.CMD_NONE;
            if (!rtX000.BTRunning && !rtX000.STRunning)
                AddCommand(X010_IR.CMD_STOP);
        }

        /// <summary>
        /// Replaces the guide list with the suspension command only while neither a brake test nor
        /// a suspension test is running.
        /// </summary>
        private void onSuspension(ushort value)
        {
            if (!rtX000.BTRunning && !rtX000.STRunning)
                AddCommand(X010_IR.CMD_SUSPENSION);
        }

        /// <summary>
        /// Builds the guide list in two passes: the first pass replaces the list with STOP or
        /// PRINT, and the second appends or replaces it with the roller command. While PRINT is
        /// held back in MotMode, the first pass adds nothing. For example, with MotMode off and
        /// both sides tested, PRINT is set and then LR is appended, giving [PRINT, LR].
        /// </summary>
        protected override void UpdateCommandGuide(bool active = false)
        {
            if (this.FCGuideActive || TelroZa.Core.AppControl.CoreControl.appControl.Settings.CustomerUseX210())
                return;
            
            //CMD_STOP
            if (rtX010.STRunning || rtX010.BTRunning)
                AddCommand(X010_IR.CMD_STOP);
            else if (!(rtX010.MotMode && AxleStarts <= 3 && rtX010.TestBoth()) && !(AxleStarts <= 2 && !rtX010.TestBoth()))
				AddCommand(X010_IR.CMD_PRINT);

            if (!rtX010.STRunning && !rtX010.BTRunning)
            {
                if (rtX010.WheelsInRollers)
                {
                    if (rtX010.MotMode)
                    {
                        // Traced with both sides tested and no 4x4, the steps go L (1), R (2), LR
                        // (3), L (4). At 4 starts PRINT is appended. Without TestBoth the steps go
                        // L, R, L, and PRINT appears at 3 starts.
                        if (lastCommand == X010_IR.CMD_NONE)
                        {
                            if (rtX010.Tested4x4) lastCommand = X010_IR.CMD_RevL;
                            else lastCommand = X010_IR.CMD_L;
                            AxleStarts = 1;
                        }
                        else if (RollersJustStopped)
                        {
                            AxleStarts++;
							if (lastCommand == X010_IR.CMD_LR)
                                if (rtX010.Tested4x4) lastCommand = X010_IR.CMD_RevL;
                                else lastCommand = X010_IR.CMD_L;
							else if (lastCommand == X010_IR.CMD_L || lastCommand == X010_IR.CMD_RevL)
                                if (rtX010.Tested4x4) lastCommand = X010_IR.CMD_RevR;
                                else lastCommand = X010_IR.CMD_R;
							else if (lastCommand == X010_IR.CMD_R || lastCommand == X010_IR.CMD_RevR)
							{
								if (rtX010.AxleNoStr == "P" || rtX010.Tested4x4)
                                    if (rtX010.Tested4x4) lastCommand = X010_IR.CMD_RevL;
                                    else lastCommand = X010_IR.CMD_L;
                                else
                                    lastCommand = X010_IR.CMD_LR;
							}
						}
                        // AddCommand clears the list first, so the roller command leads and PRINT
                        // can only follow it.
                        AddCommand(lastCommand);
						if (AxleStarts > 3 && rtX010.TestBoth() || AxleStarts > 2 && !rtX010.TestBoth())
							AddCommand(X010_IR.CMD_PRINT, false);
                        RollersJustStopped = false;
                    }
                    else
                        AddCommand(X010_IR.CMD_LR, false);
                }
                else
                    AddCommand(X010_IR.CMD_RESET);
            }
            else
                AddCommand(X010_IR.CMD_F1,false);
        }

        protected override bool SaveQuickCommandsExist()
        {
            // Only a saved list with more than one entry counts; a single saved button is treated
            // as nothing saved.
            return TelroZa.Core.AppControl.CoreControl.appControl.Settings.X010QuickButtons.Count > 1;
        }

        protected override bool ApplySavedQuickCommands()
        {
            List<X010_IR> tmp = new List<X010_IR>();
            foreach (int i in TelroZa.Core.AppControl.CoreControl.appControl.Settings.X010QuickButtons)
            {
                tmp.Add((X010_IR)i);
            }
            // The stop command becomes permanent exactly when it is among the saved buttons.
            rtX010.PermanentStopCommand = tmp.Contains(X010_IR.CMD_STOP);
            rtX010.QuickCommands = tmp;
            return tmp.Count > 0;
        }

        /// <summary>
        /// Fills GuideCommands, not QuickCommands, with LR followed by three commands that depend
        /// on CustomerUseX210.
        /// </summary>
        protected override void ApplyDefaultQuickCommands()
        {
            List<X010_IR> tmp = new List<X010_IR>();
            tmp.Add(X010_IR.CMD_LR);
			if (TelroZa.Core.AppControl.CoreControl.appControl.Settings.CustomerUseX210())
            {
				tmp.Add(X010_IR.CMD_PRINTSERVICE);
				tmp.Add(X010_IR.CMD_PRINTHANDBRAKE);
				tmp.Add(X010_IR.CMD_PRINT);
            }
			else
            { 
				tmp.Add(X010_IR.CMD_SUSPENSION);
				tmp.Add(X010_IR.CMD_PRINT);
				tmp.Add(X010_IR.CMD_CLEAR);
			}
            rtX010.GuideCommands = tmp;
        }

        protected override void ClearDefaultQuickCommands() {
            // The guide commands are reset whenever they hold any entries.
            if (rtX010.GuideCommands.Count > 0)
                rtX010.GuideCommands = new List<X010_IR>();
        }

        /// <summary>
        /// Toggles membership. The list from the getter is changed in place and then assigned back
        /// so the setter runs.
        /// </summary>
        public void AddRemoveQuickCommand(object _command)
        {
            X010_IR command = (X010_IR)_command;
            List<X010_IR> qc = rtX010.QuickCommands;
            if (qc.Contains(command))
                qc.Remove(command);
            else
                qc.Add(command);
            rtX010.QuickCommands = qc;
        }

        /// <summary>
        /// With clearcommands true the list becomes just this command, even if it was present. With
        /// false the command is appended only when absent, so no duplicate is added.
        /// </summary>
        public void AddCommand(object _command, bool clearcommands = true)
        {
            X010_IR command = (X010_IR)_command;
            if (!rtX010.GuideCommands.Contains(command)|clearcommands) {
                List<X010_IR> tmp = rtX010.GuideCommands;
                if (clearcommands)
                    tmp.Clear();
                tmp.Add(command);
                rtX010.GuideCommands = tmp;
            }
        }
        /// <summary>
        /// Does nothing when the command is absent, so no assignment and no setter side effects
        /// happen.
        /// </summary>
        public void RemoveCommand(object _command)
        {
            X010_IR command = (X010_IR)_command;
            if (rtX010.GuideCommands.Contains(command))
            {
                List<X010_IR> tmp = rtX010.GuideCommands;
                tmp.Remove(command);
                rtX010.GuideCommands = tmp;
            }
        }
        public List<int> GetGuideCommandsAsIntList()
        {
            List < int > tmpInt = new List<int>();
            foreach (X010_IR b in rtX010.GuideCommands)
            {
                tmpInt.Add((int)b);
            }
            return tmpInt;
        }
    }
}

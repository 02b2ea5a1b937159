/*
 * Converts guide telegrams from the brake tester into guide commands and guide text on a shared
 * realtime object. UpdateGuide parses a telegram, and only if it is active records that the guide
 * is active and passes the buttons to NewCommand. NewCommand filters the buttons, translates their
 * IDs for X210 systems, and publishes them. Subclasses supply quick-command storage through the
 * abstract methods, and ApplyQuickCommands picks saved or default commands.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TelroZa.Core.Braketest;
using TelroZa.Core.Helpers;


#region Commands/Quick access keys

namespace TelroZa.Core.InspectionTest.Braketest
{
    public abstract class BraketestGuideCommandHandler
    {
        /// <summary>
        /// Every guide command and guide text update is written into this realtime object given at
        /// construction.
        /// </summary>
        protected BraketestRealtime rtX000;
        /// <summary>
        /// Set by any active guide telegram and cleared only by Reset, which BrakeTest.Start calls.
        /// </summary>
        protected bool FCGuideActive;

        protected abstract bool SaveQuickCommandsExist();
        protected abstract bool ApplySavedQuickCommands();
        protected abstract void ApplyDefaultQuickCommands();
        protected abstract void ClearDefaultQuickCommands();

        public BraketestGuideCommandHandler(BraketestRealtime realtimedata)
        {
            rtX000 = realtimedata;
        }

        public void Reset()
        {
            FCGuideActive = false;
        }

        /// <summary>
        /// Maps each GuideCommands value to the GuideCommand_X010 member of the same name. Any ID
        /// without a case, including unknown ones, is returned unchanged.
        /// </summary>
        private int X200ToX010Command(int command)
        {
            switch (command)
            {
                case (int) GuideCommands.TESTERTYPE_CONFIG:
                    return (int) GuideCommand_X010.TESTERTYPE_CONFIG;
                case (int) GuideCommands.SHOWSPEED:
                    return (int) GuideCommand_X010.SHOWSPEED;
                case (int) GuideCommands.SHOWRPM:
                    return (int) GuideCommand_X010.SHOWRPM;
                case (int) GuideCommands.SHOWWITHOUTBRAKE:
                    return (int) GuideCommand_X010.SHOWWITHOUTBRAKE;
                case (int) GuideCommands.SUS_SWITCH:
                    return (int) GuideCommand_X010.SUS_SWITCH;
                case (int) GuideCommands.PARK_SWITCH_SUS:
                    return (int) GuideCommand_X010.PARK_SWITCH_SUS;
                case (int) GuideCommands.OVERRUN_AND_SPEED:
                    return (int) GuideCommand_X010.OVERRUN_AND_SPEED;
                case (int) GuideCommands.ANDREASSEN_TEST:
                    return (int) GuideCommand_X010.ANDREASSEN_TEST;
                case (int) GuideCommands.COMMAND_SWITCH_TO_SAVED_TEST:
                    return (int) GuideCommand_X010.COMMAND_SWITCH_TO_SAVED_TEST;
                case (int) GuideCommands.LIFT_CENTER_TRIGGER:
                    return (int) GuideCommand_X010.LIFT_CENTER_TRIGGER;
                case (int) GuideCommands.LIFT_LEFT_TRIGGER:
                    return (int) GuideCommand_X010.LIFT_LEFT_TRIGGER;
                case (int) GuideCommands.LIFT_RIGHT_TRIGGER:
                    return (int) GuideCommand_X010.LIFT_RIGHT_TRIGGER;
                case (int) GuideCommands.IDENT:
                    return (int) GuideCommand_X010.IDENT;
                case (int) GuideCommands.COMMAND_EVAL:
                    return (int) GuideCommand_X010.COMMAND_EVAL;
                case (int) GuideCommands.PRINTTEST:
                    return (int) GuideCommand_X010.PRINTTEST;
                case (int) GuideCommands.GOTO_MENUPOINT:
                    return (int) GuideCommand_X010.GOTO_MENUPOINT;
                case (int) GuideCommands.BACK_RESET:
                    return (int) GuideCommand_X010.BACK_RESET;
                case (int) GuideCommands.COMMAND_NEW_TEST:
                    return (int) GuideCommand_X010.COMMAND_NEW_TEST;
                case (int)GuideCommands.COMMAND_NEW_TEST_LIGHT:
                    return (int)GuideCommand_X010.COMMAND_NEW_TEST_LIGHT;
                case (int) GuideCommands.COMMAND_IGNORE_SUS:
                    return (int) GuideCommand_X010.COMMAND_IGNORE_SUS;
                case (int) GuideCommands.UNSTABLE_PROFILE:
                    return (int) GuideCommand_X010.UNSTABLE_PROFILE;
                case (int) GuideCommands.AUTO_ON_OFF:
                    return (int) GuideCommand_X010.AUTO_ON_OFF;
                case (int) GuideCommands.SUS_ZERO_RESET:
                    return (int) GuideCommand_X010.SUS_ZERO_RESET;
                case (int) GuideCommands.COMMAND_CONTINUE:
                    return (int) GuideCommand_X010.COMMAND_CONTINUE;
                default:
                    return command;
            }
        }

        private void NewCommand(TGuideDataObject GuideData)
        {
            // Builds a log line of all button IDs, each followed by a comma, so IDs 3 and 7 log as
            // "3,7,".
            var all_ids = "";
            List<int> gButtons = new List<int>();
            foreach (var b in GuideData.GuideButtons)
            {
                all_ids = all_ids + b.Id + ",";
            }

            MyDebug.Write(all_ids);
            foreach (var b in GuideData.GuideButtons)
            {
                // Buttons with an empty description are dropped and never reach the realtime
                // object.
                if (b.Description != string.Empty)
                {
                    // The translation is applied only when the global brake system is BSX210.
                    // Other systems pass the IDs through as received.
                    if (MyVar.BrakeSystem == MyVar.BSX210)
                    {
                        gButtons.Add(X200ToX010Command(b.Id));
                    }
                    else
                    {
                        gButtons.Add(b.Id);
                    }
                }
            }

            // If no buttons survive the filter, the previous guide commands stay in place rather
            // than being cleared.
            if (gButtons.Count > 0)
            {
                rtX000.SetGuideCommands(gButtons);
            }
        }

        public void UpdateGuide(byte[] data)
        {
            TGuideDataObject GPC;
            ConvertTlgs.ByteArrayToGuideDataStruct(data, out GPC);

            // Inactive telegrams change nothing, not even FCGuideActive.
            if (GPC.Active)
            {
                FCGuideActive = true;
                NewCommand(GPC);

                // X010 and X210 show the headline as guide text, while X200 takes only the
                // evaluation flag. Any other system value updates just the commands.
                switch (MyVar.BrakeSystem)
                {
                    case MyVar.BSX010:
                    case MyVar.BSX210:
                        MyDebug.Write("GUIDE TEXT :" + GPC.HeadLine);
                        rtX000.GuideText = GPC.HeadLine;
                        break;
                    case MyVar.BSX200:
                        rtX000.GuideEval = GPC.GuideEval;
                        break;
                }
            }
        }

        protected virtual void UpdateCommandGuide(bool active = false)
        {
        }

        public void ApplyQuickCommands()
        {
            // Saved quick commands take precedence. When they apply, the defaults are cleared;
            // otherwise the defaults are applied.
            if(ApplySavedQuickCommands())
            {
                ClearDefaultQuickCommands();
            }
            else
            {
                ApplyDefaultQuickCommands();
            }

            // Called with its default false, and the base version does nothing.
            UpdateCommandGuide();
        }
    }
}
#endregion

/*
 * Keeps the X200 quick and guide IR command lists on the shared realtime object. Saved quick
 * buttons are read from application settings as integers and cast to commands, and guide commands
 * are toggled one at a time and exported back as integers.
 */
using System.Collections.Generic;
using TelroZa.Core.AppControl;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class X200GuideCommandHandler : BraketestGuideCommandHandler, IGuideCommandHandler
    {
        private X200RealtimeBase rtX200;

        public X200GuideCommandHandler(X200RealtimeBase realtimedata) : 
            base(realtimedata)
        {
            this.rtX200 = realtimedata;
        }

        protected override bool ApplySavedQuickCommands()
        {
            List<X200_IR> quickCommands = new List<X200_IR>();
            foreach (int intCommand in CoreControl.appControl.Settings.X200QuickButtons)
            {
                quickCommands.Add((X200_IR) intCommand);
            }

            // While toggling IR commands is desired, stop has to remain unpacked until a permanent stop command is issued
            this.rtX200.PermanentStopCommand = quickCommands.Contains(X200_IR.CMD_STOP);

            this.rtX200.QuickCommands = quickCommands;
            // The return is true when at least one saved command was applied.
            return (quickCommands.Count > 0);
        }

        protected override bool SaveQuickCommandsExist()
        {
            // Saved commands count as present only when there are two or more.
            return (CoreControl.appControl.Settings.X200QuickButtons.Count > 1);
        }

        private void AddCommandToGuide(List<X200_IR> guidecommands, X200_IR cmd)
        {
            if (!this.rtX200.QuickCommands.Contains(cmd))
            {
                guidecommands.Add(cmd);
            }
        }
        
        protected override void ApplyDefaultQuickCommands()
        {
            this.rtX200.ApplyDefaultQuickCommands();
        }

        protected override void ClearDefaultQuickCommands()
        {
            // The guide commands are reset whenever they hold any entries.
            if (this.rtX200.GuideCommands.Count > 0)
                this.rtX200.GuideCommands = new List<X200_IR>();
        }

        /// <summary>
        /// Adding a command that is absent and removing one that is present makes each call a
        /// toggle; the list is assigned back so the realtime object's setter runs.
        /// </summary>
        public void AddRemoveQuickCommand(object _command)
        {
            X200_IR cmd = (X200_IR)_command;
            List<X200_IR> cmds = this.rtX200.GuideCommands;

            // Toggle the command in the guide commands
            if (cmds.Contains(cmd))
            {
                cmds.Remove(cmd);
            }
            else
            {
                cmds.Add(cmd);
            }

            this.rtX200.GuideCommands = cmds;
        }

        /* Convert the X200 guide commands to a list of ints for transmission */
        public List<int> GetGuideCommandsAsIntList()
        {
            List<int> cmds = new List<int>();
            foreach (X200_IR cmd in this.rtX200.GuideCommands)
            {
                cmds.Add((int)cmd);
            }

            return cmds;
        }
    }
}

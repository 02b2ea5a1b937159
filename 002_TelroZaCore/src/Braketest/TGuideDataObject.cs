/*
 * Holds one decoded guide telegram: its PDA header, a state word, an optional evaluation, headline
 * and information texts, and a fixed set of five buttons of which ButtonCount are in use. A state
 * of -8000 means no guide is active, and Clear restores that value.
 */
namespace TelroZa.Core.Braketest
{
    public class TGuideDataObject
    {
        public TPdaHeader PDAHeader;
        public short GuideState;
        public bool? GuideEval;
        public string HeadLine;
        public string Information;
        public byte ButtonCount;
        public TGuideButton[] GuideButtons;

        public TGuideDataObject()
        {
            PDAHeader = new TPdaHeader();
            GuideButtons = new TGuideButton[5];

            for (int i = 0; i < 5; i++)
                GuideButtons[i] = new TGuideButton();

            Clear();
        }

        public void Clear()
        {
            PDAHeader.Clear();

            GuideState = -8000;
            HeadLine = "";
            Information = "";
            ButtonCount = 0;

            for (int i = 0; i < 5; i++)
                GuideButtons[i].Clear();
        }

        public bool Active
        {
            get
            {
                return GuideState != -8000;
            }

            set
            {
                // Setting true has no effect; only false changes the state.
                if (!value)
                    GuideState = -8000;
            }
        }
    }
}

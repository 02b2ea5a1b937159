/*
 * Holds the limit and pre-test engine conditions for a smoke test, plus Edited and Changed flags,
 * all zeroed or false at construction.
 */
namespace TelroZa.Core.InspectionTest
{
    public class SmokeTestRequirements
    {
        /// <summary>
        /// Static, so it counts constructions across all instances and ToString shows the current
        /// total: after three are built, each one reports Instance:3.
        /// </summary>
        public static int instanceNo;
        public double K_Limit;

        private int preTestMinRPM;
        public int PreTestMinRPM
        {
            get { return preTestMinRPM; }
            set { preTestMinRPM = value; }
        }

        public int PreTestMaxRPM;
        public int PreTestOilTemp;
        public bool Edited;
        public bool Changed;

        public SmokeTestRequirements  ()
        {
            Edited = false;
            Changed = false;
            K_Limit = 0;
            PreTestMinRPM = 0;
            PreTestMaxRPM = 0;
            PreTestOilTemp = 0;
            instanceNo++;
        }

        public override string ToString()
        {
            return "Instance:" + instanceNo.ToString() + " Min: " + PreTestMinRPM.ToString() + " Max:" + PreTestMaxRPM.ToString() + "Changed:" + Changed.ToString() + "Edited:" + Edited.ToString();
        }
    }
}

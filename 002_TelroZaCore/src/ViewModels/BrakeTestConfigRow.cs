/*
 * Holds one row of the brake-test configuration table: ten consecutive values read from a
 * BraketestConfig, starting at the row's index. Adr0–Adr9 each bind to one slot of rowValues and
 * raise a change notification when set, and Load copies a whole row through them.
 */
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.ViewModels
{
    public class BrakeTestConfigRow : ViewModelBase
    {
        /// <summary>
        /// The first configuration address of this row.
        /// </summary>
        public int Row { get; private set; }   
        public int Adr0
        {
            get => rowValues[0];
            set
            {
                rowValues[0] = value;
                OnPropertyChanged("Adr0");
            }
        }
        public int Adr1
        {
            get => rowValues[1];
            set
            {
                rowValues[1] = value;
                OnPropertyChanged("Adr1");
            }
        }
        public int Adr2
        {
            get => rowValues[2];
            set
            {
                rowValues[2] = value;
                OnPropertyChanged("Adr2");
            }
        }
        public int Adr3
        {
            get => rowValues[3];
            set
            {
                rowValues[3] = value;
                OnPropertyChanged("Adr3");
            }
        }
        public int Adr4
        {
            get => rowValues[4];
            set
            {
                rowValues[4] = value;
                OnPropertyChanged("Adr4");
            }
        }
        public int Adr5
        {
            get => rowValues[5];
            set
            {
                rowValues[5] = value;
                OnPropertyChanged("Adr5");
            }
        }
        public int Adr6
        {
            get => rowValues[6];
            set
            {
                rowValues[6] = value;
                OnPropertyChanged("Adr6");
            }
        }
        public int Adr7
        {
            get => rowValues[7];
            set
            {
                rowValues[7] = value;
                OnPropertyChanged("Adr7");
            }
        }
        public int Adr8
        {
            get => rowValues[8];
            set
            {
                rowValues[8] = value;
                OnPropertyChanged("Adr8");
            }
        }
        public int Adr9
        {
            get => rowValues[9];
            set
            {
                rowValues[9] = value;
                OnPropertyChanged("Adr9");
            }
        }
        

        /// <summary>
        /// Public, so code that writes to this array directly raises no change notification; writes
        /// through the Adr properties do.
        /// </summary>
        public int[] rowValues = new int[10];

        public BrakeTestConfigRow( BraketestConfig config, int index    )
        {
            // Reads the addresses index to index + 9, e.g. index 20 fills rowValues[0..9] from
            // addresses 20–29.
            for (byte i = 0; i < 10; i++)
            {
                rowValues[i] = config.GetValueAtAdr(index + i);
            }
            Row = index;
        }

        /// <summary>
        /// Copies the values through the setters, so each of the ten slots raises its own
        /// notification. Row is not copied, so the row keeps its own index.
        /// </summary>
        public void Load(BrakeTestConfigRow rowUpdate)
        {
            this.Adr0 = rowUpdate.Adr0;
            this.Adr1 = rowUpdate.Adr1;
            this.Adr2 = rowUpdate.Adr2;
            this.Adr3 = rowUpdate.Adr3;
            this.Adr4 = rowUpdate.Adr4;
            this.Adr5 = rowUpdate.Adr5;
            this.Adr6 = rowUpdate.Adr6;
            this.Adr7 = rowUpdate.Adr7;
            this.Adr8 = rowUpdate.Adr8;
            this.Adr9 = rowUpdate.Adr9;
        }

    }
}

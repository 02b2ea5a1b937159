/*
 * Represents a vehicle record for data-bound display. Most accessors read strings from the
 * Predefined dictionary, keyed by integer field id, while the demo flag switches them to private
 * fields. Three subclasses build placeholder records by calling one Create method from their
 * constructor. CopyFrom takes fresh data from another record. When Predefined differs, it calls
 * UpdateVehicleLines, which rebuilds the three display Lines from predefined fields, data-service
 * lookups and the customer setting, then raises PropertyChanged for each line property.
 */
using CommonServiceLocator;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;

namespace TelroZa.Core.AppControl
{
    /// <summary>
    /// Placeholder record whose values come from CreateDemoCar, so its accessors never read
    /// Predefined.
    /// </summary>
    public class DemoQueueObject : QueueObject
    {
        public DemoQueueObject() : base()
        {
            CreateDemoCar();
        }
    }

    public class RBTQueueObject : QueueObject
    {
        public RBTQueueObject() : base()
        {
            CreateRBTCar();
        }
    }

    public class StandAloneQueueObject : QueueObject
    {
        public StandAloneQueueObject() : base()
        {
            CreateStandAloneCar();
        }
    }

    /// <summary>
    /// The Create methods set demo to true before assigning Lines[0] = RegNo. With the opposite
    /// order, RegNo would read Predefined, which is still empty at that point.
    /// </summary>
    public class QueueObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// GetExtraValue reads index 1 of each array, so every stored array needs at least two
        /// entries.
        /// </summary>
        public Dictionary<int, string[]> Extra = new Dictionary<int, string[]>();
        public string guid = string.Empty;
        public string[] Lines = { "Unlinked", "-", "-" };
        /// <summary>
        /// Keys are PreID values cast to int, or raw ids such as 3077 and 3078. It is read only
        /// while demo is false.
        /// </summary>
        public Dictionary<int, string> Predefined = new Dictionary<int, string>();
        /// <summary>
        /// Evaluated once per construction: false only when the customer is LITHUANIA and anonymous
        /// mode is off.
        /// </summary>
        public bool SubProductsAccepted = !CoreControl.appControl.Settings.CustomerIs(Customers.LITHUANIA) || CoreControl.appControl.AnonymousMode;
        public string Value = "Unlinked";
        private string make = "Unknown";
        private string registrationno = "Unknown";

        private int vehicleclass;
        public bool demo;
        public int SaveCount;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// All three Create methods set vehicleclass to 30, so placeholder records report 30 here.
        /// </summary>
        public int ClassGroupID => demo ? vehicleclass : GetPredefinedIntValue(PreID.VehicleClass);

        public string GUID => demo ? guid : GetPredefinedValue(PreID.GUID);

        public string Line1 { get { return Lines[0]; } }
        /// <summary>
        /// Splits Lines[0] at the first ';'. For "AB12;X" it gives "AB12". A ';' at index 0 or no
        /// ';' at all returns the whole line.
        /// </summary>
        public string Line1a { get
            {
                int pos = Lines[0].IndexOf(";");
                if (pos > 0)
                    return Lines[0].Substring(0,pos);
                return Lines[0];
            } }
        /// <summary>
        /// For "AB12;X" it gives "X". It returns an empty string when ';' is missing, is at index
        /// 0, or is the last character, as in "AB12;".
        /// </summary>
        public string Line1b
        {
            get
            {
                int pos = Lines[0].IndexOf(";");
                if (pos>0 && Lines[0].Length-1 > pos)
                    return Lines[0].Substring(pos+1);
                return "";
            }
        }
        public string Line2 { get { return Lines[1]; } }
        public string Line3 { get { return Lines[2]; } }

        public string Make { get { return make; } set { make = value; } }

        /// <summary>
        /// A non-numeric stored axle value makes Convert.ToInt32 throw inside
        /// GetPredefinedIntValue.
        /// </summary>
        public int NumberOfAxles => demo ? 2 : Convert.ToInt32(GetPredefinedIntValue(PreID.Axles));

        public string RegistrationNo { get { return registrationno; } set { registrationno = value; } }

        public string RegNo => demo ? registrationno : GetPredefinedValue(PreID.RegNo);

        public int SortOrder { get; set; }
        public string TestSkabelonID => demo ? "1" : GetPredefinedValue(PreID.TestTemplateID);

        public QueueObject CreateDemoCar()
        {
            demo = true;
            make = "Volvo";
            registrationno = "AS1234";
            guid = MyVar.EmptyGuid;
            Value = "Amazone";
            vehicleclass = 30;

            Lines[0] = RegNo;
            Lines[1] = make + " " + Value;
            Lines[2] = "Arthur Miller";

            NotifyPropertyChangedLines();

            return this;
        }

        public QueueObject CreateRBTCar()
        {
            demo = true;
            make = string.Empty;
            registrationno = "RBT";
            guid = MyVar.EmptyGuid;
            Value = "";
            vehicleclass = 30;

            // Lines[1] becomes a single space here, because make and Value are both empty.
            Lines[0] = RegNo;
            Lines[1] = make + " " + Value;
            Lines[2] = "";

            NotifyPropertyChangedLines();

            return this;
        }

        public QueueObject CreateStandAloneCar()
        {
            demo = true;
            make = "Mode";
            registrationno = string.Empty;
            guid = MyVar.EmptyGuid;
            Value = "";
            vehicleclass = 30;

            // registrationno is empty, so Lines[0] is empty and Lines[1] becomes "Mode ".
            Lines[0] = RegNo;
            Lines[1] = make + " " + Value;
            Lines[2] = "";


            NotifyPropertyChangedLines();

            return this;
        }

        /// <summary>
        /// A missing key and a stored empty string both return defValue. Any other non-numeric text
        /// throws a FormatException.
        /// </summary>
        public int GetPredefinedIntValue(PreID fieldID, int defValue = 0)
        {
            var v = GetPredefinedValue(fieldID);
            return v == string.Empty ? defValue : Convert.ToInt32(v);
        }

        public string GetPredefinedValue(PreID fieldID)
        {
            int id = (int)fieldID;
            return Predefined.ContainsKey(id) ? Predefined[id] : string.Empty;

        }
        public string GetPredefinedValue(int fieldid)
        {

            return Predefined.ContainsKey(fieldid) ? Predefined[fieldid] : string.Empty;

        }


        public int GetPredefinedIntValue(int fieldid)
        {
            var v = GetPredefinedValue(fieldid);
            return v == string.Empty ? 0 : Convert.ToInt32(v);
        }


        /// <summary>
        /// A stored value equal to the text of -8000.0 is returned as empty, the same as a missing
        /// id.
        /// </summary>
        public string GetExtraValue(int fieldid)
        {
            if (Extra.ContainsKey(fieldid))
            {
                string tmp = Extra[fieldid][1];
                return tmp != (-8000.0).ToString() ? tmp : "";
            }
            return string.Empty;
        }

        public void ResetLines()
        {
            // A missing registration number gives an empty value. Only Lines[0] is reset here.
            Lines[0] = GetPredefinedValue(PreID.RegNo);
            // Falls back to the VIN when there is no registration number. If both are missing,
            // Lines[0] stays empty.
            if (Lines[0]==string.Empty)
                Lines[0] = GetPredefinedValue(PreID.VIN);

            OnPropertyChanged("Line1");
        }

        /// <summary>
        /// Shares the other record's dictionary rather than copying it, so later writes through
        /// either record are seen by both.
        /// </summary>
        public void AssignPredefined(QueueObject queueobject)
        {
            Predefined = queueobject.Predefined;
        }

        public void AssignPredefinedValue(int id, string data)
        {
            Predefined[id] = data;
        }

        public override string ToString()
        {
            return GUID;
        }

        public void NotifyPropertyChangedLines()
        {
            OnPropertyChanged("Line1");
            OnPropertyChanged("Line1a");
            OnPropertyChanged("Line1b");
            OnPropertyChanged("Line2");
            OnPropertyChanged("Line3");
        }

        public bool Contains(string search)
        {
            return StringLib.FoundInAny(search, new[] { RegNo, Line1, Line2, Line3 });
        }

        /// <summary>
        /// Only keys present in source are compared. If this record has {1:"a",2:"b"} and source
        /// has {1:"a"}, nothing counts as changed and Predefined is kept.
        /// </summary>
        public void CopyFrom(QueueObject source)
        {
            bool predef_changed = false;

            foreach (int key in source.Predefined.Keys)
            {
                if (!Predefined.ContainsKey(key) || Predefined[key] != source.Predefined[key])
                {
                    predef_changed = true;
                    break;
                }
            }
            // Extra is always replaced by reference, even when Predefined is unchanged.
            Extra = source.Extra;
            if (predef_changed)
            {
                Predefined = source.Predefined;
                UpdateVehicleLines();
                // UpdateVehicleLines returns at its first await, so this notification fires before
                // the looked-up descriptions arrive. UpdateVehicleLines notifies again when it
                // finishes.
                NotifyPropertyChangedLines();
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its exceptions. It starts from
        /// ResetLines, so line0 begins as the registration number or VIN.
        /// </summary>
        public async void UpdateVehicleLines()
        {
            QueueObject vehicleInQueue = this;
            vehicleInQueue.ResetLines();
            string line0 = string.Empty;
            


            string line1 = string.Empty;
            string line2 = string.Empty;

            line0 += vehicleInQueue.Lines[0];
            line1 += vehicleInQueue.Lines[1];
            line2 += vehicleInQueue.Lines[2];

            IDataService ds = ServiceLocator.Current.GetInstance<IDataService>();

            try
            {
                // A value of "-1" or null skips the lookup. Parse failures and data-service errors
                // are swallowed by the empty catch, so line0 keeps only the registration part.
                if (vehicleInQueue.Predefined.ContainsKey(3077) && vehicleInQueue.Predefined[3077] != "-1" && vehicleInQueue.Predefined[3077] != null)
                {
                    var t77_item = await ds.GetTestItemsAsync(103, 77);
                    var t77 = t77_item.Any() ? t77_item.ElementAt(0).FIELDTYPES : "0";

                    // The test item's FIELDTYPES (or "0" when there are none) selects the
                    // field-type list, and the stored value selects the entry. The first match's
                    // DESCRIPTION is appended.
                    var t77_2 = await ds.GetFieldTypeItemsAsync(StringLib.StringSearch(StringLib.StringConvert(t77), 1), Int32.Parse(vehicleInQueue.Predefined[3077]));


                    if (t77_2.Any())
                        line0 += " " + t77_2.ElementAt(0).DESCRIPTION;
                }
            }
            catch (Exception e)
            { }

            try
            {
                if (vehicleInQueue.Predefined.ContainsKey(3078) && vehicleInQueue.Predefined[3078] != "-1" && vehicleInQueue.Predefined[3078] != null)
                {
                    var t78_item = await ds.GetTestItemsAsync(103, 78);
                    var t78 = t78_item.Any() ? t78_item.ElementAt(0).FIELDTYPES : "0";

                    var t78_2 = await ds.GetFieldTypeItemsAsync(StringLib.StringSearch(StringLib.StringConvert(t78), 1), Int32.Parse(vehicleInQueue.Predefined[3078]));


                    if (t78_2.Any())
                        line0 += " " + t78_2.ElementAt(0).DESCRIPTION;
                }
            }
            catch (Exception e)
            { }

            line1 = vehicleInQueue.GetPredefinedValue(PreID.Make) + " " + vehicleInQueue.GetPredefinedValue(PreID.Model);

            // BookingDate holds a tick count as text, so an empty value leaves bookingtime at
            // DateTime.MinValue.
            var bookingtime = new DateTime(DateTime.MinValue.Ticks);

            string tmp = vehicleInQueue.GetPredefinedValue(PreID.BookingDate);

            if (tmp == string.Empty)
            {
                line2 = string.Empty;
            }
            else
            {
                bookingtime = new DateTime(Convert.ToInt64(tmp));
                line2 = bookingtime.ToString();
            }

            // The customer name replaces the booking time when there is no booking date, or when
            // it falls before MyVar.DelphiTime plus one day (24*3600*TicksPerSecond =
            // 864,000,000,000 ticks).
            if (line2 == string.Empty || bookingtime.Ticks < MyVar.DelphiTime + (24 * 3600 * TimeSpan.TicksPerSecond))
            {
                line2 = vehicleInQueue.GetPredefinedValue(PreID.FName) + " " + vehicleInQueue.GetPredefinedValue(PreID.LName);
                // When both name parts are empty, the concatenation is a single space, so the
                // company name is used instead.
                if (line2 == " ")
                {
                    line2 = vehicleInQueue.GetPredefinedValue(PreID.Company);
                }
            }

            // For the listed customers, each non-empty plate, plate code or protocol number
            // replaces the matching line built above.
            if (CoreControl.appControl.Settings.CustomerIs(Customers.DubaiGalrebex, Customers.AbauDhabiInspectioniCALTEVEX, Customers.DubaiInspectionTordazo, Customers.FenbeliaTestingCenter, Customers.DubaiInspectionZENNOZA, Customers.DubaiInspectionLanvoza, Customers.QatarInspection))
            {
                string RegNo = vehicleInQueue.GetPredefinedValue(PreID.RegNo);
                if (RegNo != "")
                    line0 = "Plate No: " + RegNo;

                RegNo = vehicleInQueue.GetPredefinedValue(PreID.PlateCode);
                if (RegNo != "")
                    line1 = "Code: " + RegNo;

                RegNo = vehicleInQueue.GetPredefinedValue(PreID.ProtocolNo);
                if (RegNo != "")
                    line2 = "Token No: " + RegNo;
            }

            // The awaited lookups finish before this point, so the three lines are written
            // together under the lock and then announced.
            lock (this)
            {
                vehicleInQueue.Lines[0] = line0;
                vehicleInQueue.Lines[1] = line1;
                vehicleInQueue.Lines[2] = line2;

                vehicleInQueue.NotifyPropertyChangedLines();
            }
        }

    }

}

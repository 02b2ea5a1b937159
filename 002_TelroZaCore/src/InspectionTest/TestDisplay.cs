/*
 * Presents one TestSlot in the test list: translated name, status-driven icons and colours, the
 * result icon and whether the tester drop-down shows. Sorting uses DisplayIndex through CompareTo.
 * Assigning Slot, which the constructor does, installs OnStatusChanged as the slot's status
 * callback and replaces any callback set before. As a result, the display refreshes all its
 * status-dependent bindings when the slot's status changes. PropertyChanged refreshes
 * DropDownVisible separately, since that value depends on settings and tester counts rather than
 * status.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.ViewModels;
using System;

namespace TelroZa.Core.InspectionTest
{
	public class TestDisplay : ViewModelBase, IComparable
	{
		private TestSlot testSlot;

		public int DisplayIndex { get; set; }
		public int CompareTo(object obj)
		{
			// Throws ArgumentException for null or any object that is not a TestDisplay.
			TestDisplay _TestInfo = obj as TestDisplay;
			if (_TestInfo == null)
				throw new ArgumentException("Object is not TestDisplay");
			return DisplayIndex.CompareTo(_TestInfo.DisplayIndex);
		}

		public string Description
		{
			get
			{
				// Always empty.
				return "";
			}
		}

		public int TesterIndex
		{
			get { return Slot.TesterIndex; }
			set
			{
				// Writes through to the slot and raises the change notification itself.
				Slot.TesterIndex = value;
				OnPropertyChanged("TesterIndex");
			}
		}

		public string DisplayName
		{
			get
			{
				switch (Slot.ID)
				{
					case TestType.Brake: return Translate("_BrakeTest", "");
					case TestType.Sideslip: return Translate("_SideSlip", "");
					case TestType.Suspension: return Translate("_Suspension", "");
					case TestType.Headlight: return Translate("_HeadlightTest", "");
					case TestType.Emission: return Translate("_EmissionTest", "");
					case TestType.Smoke: return Translate("_SmokeTest", "");
					case TestType.Gas: return Translate("_GasTest", "");
					case TestType.Noise: return Translate("_NoiseTest", "");
					case TestType.Speed: return Translate("_SpeedTest", "");
					case TestType.OBD: return Translate("_OBDTest", "");
					case TestType.TyreLoadIndex: return Translate("_TyreLoadIndex", "");
					case TestType.TyrePressure: return Translate("_TyrePressures", "");
					case TestType.TyreWear: return Translate("_TreadWear", "");
					case TestType.Visual: return Translate("_VisualTest", "");
					// Tint and Tacho pass display text rather than underscore keys to Translate;
					// types without a case show an untranslated Unknown.
					case TestType.Tint: return Translate("Tint Test", "");
					case TestType.Tacho: return Translate("Tacho graph", "");
					default: return "Unknown";
				}
			}
		}

		public string IconColor
		{
			get
			{
				// Only running (Orange) and done (Green) differ; every other status is Grey. The
				// colour also forms part of the IconSource path.
				switch (testSlot.Status)
				{
					case TestStatus.possible: return "Grey";
					case TestStatus.required: return "Grey";
					case TestStatus.running: return "Orange";
					case TestStatus.done: return "Green";
					default: return "Grey";
				}
			}
		}

		public string IconSource
		{
			get
			{
				return GetIconSourcePath();
			}
		}

		public string ImageSource
		{
			get
			{
				switch (testSlot.Status)
				{
					case TestStatus.possible: return "/Assets/status_possible.png";
					case TestStatus.required: return "/Assets/status_required.png";
					case TestStatus.running: return "/Assets/status_running.png";
					case TestStatus.done: return "/Assets/status_done.png";
					default: return "";
				}
			}
		}

		public string ResultIcon
		{
			get
			{
				// Failed and dangerous share Cancel.png; any other result has no icon.
				switch (testSlot.PassFail)
				{
					case PassFailResultValue.passed: return "OK.png";
					case PassFailResultValue.warning: return "Warning.png";
					case PassFailResultValue.failed: 
					case PassFailResultValue.dangerous: return "Cancel.png";
					default: return "";
				}
			}
		}

		public bool IsTestRequired
		{
			get
			{
				return (testSlot.Status == TestStatus.required);
			}
		}

		public TestSlot Slot
		{
			get
			{
				return testSlot;
			}
			set
			{
				testSlot = value;
				testSlot.OnStatusChanged = OnStatusChanged;
				OnPropertyChanged("ImageSource");
				OnPropertyChanged("TesterIndex");
                OnPropertyChanged("TesterVisible");
            }
		}

		public bool Visible
		{
			get
			{
				// Visible for any status whose numeric value is above zero.
				return ((int)testSlot.Status > 0);
			}
		}

		public bool DropDownVisible
		{
            get
            {
                // For the type with numeric value 0, Sideslip and Suspension, the drop-down shows
                // when settings report more than one brake tester in use or the slot has more than
                // one tester. Speed, Headlight, Tint and OBD need more than one tester on the
                // slot, and all other types never show it.
                if ((int)this.Slot.ID == 0 ||
                     this.Slot.ID == TestType.Sideslip ||
                     this.Slot.ID == TestType.Suspension)
                {
                    return Core.AppControl.CoreControl.appControl.Settings.BraketestersInUse() > 1 ||
                        this.Slot.Testers.Count > 1;
                }

                if ((this.Slot.ID == TestType.Speed ||
                    this.Slot.ID == TestType.Headlight ||
                    this.Slot.ID == TestType.Tint ||
                    this.Slot.ID == TestType.OBD) &&
                    this.Slot.Testers.Count > 1)
                {
                    return true;
                }

                return false;
            }
		}
        /// <summary>
        /// Used for adding activity indicator for brake tests only
        /// </summary>
        public bool IsBrakeTest
        {
            get
            {
                return Slot.IsBraketest(false);
            }
        }
        public TestDisplay(TestSlot ASlot)
		{
			Slot = ASlot;
		}
        public string GetIconSourcePath()
		{
			// Built as prefix, colour, type name and Icon.png: a done Speed test gives
			// /Assets/Icons/LargeGreenSpeedIcon.png. Smoke and Gas reuse the Emission icon.
			String path = "/Assets/Icons/Large" + IconColor;

			switch (Slot.ID)
			{
				case TestType.Brake: path += "Braketest"; break;
				case TestType.Sideslip: path += "Sideslip"; break;
				case TestType.Suspension: path += "Suspension"; break;
				case TestType.Headlight: path += "Headlight"; break;
				case TestType.Emission: path += "Emission"; break;
				case TestType.Smoke: path += "Emission"; break;
				case TestType.Gas: path += "Emission"; break;
				case TestType.Noise: path += "Noise"; break;
				case TestType.Speed: path += "Speed"; break;
				case TestType.OBD: path += "OBD"; break;
				case TestType.TyreLoadIndex: path += "TyreLoadIndex"; break;
				case TestType.TyrePressure: path += "TyrePressure"; break;
				case TestType.TyreWear: path += "TyreThreadWear"; break;
				case TestType.Visual: path += "VisualInspection";break;
                case TestType.Tint: path += "Tint"; break;
                case TestType.Tacho: path += "Tacho"; break;
				default: path += "PlaceHolder"; break;
			}
			path += "Icon.png";
			return path;

		}

		public void OnStatusChanged()
		{
			// Raises every property derived from status, result or tester index, so bound views
			// refresh together.
			OnPropertyChanged("ImageSource");
			OnPropertyChanged("IsTestRequired");
            OnPropertyChanged("IconSource");
            OnPropertyChanged("ResultIcon");
			OnPropertyChanged("IconColor");
			OnPropertyChanged("TesterIndex");
			OnPropertyChanged("TesterVisible");
        }

		public override bool Equals(object obj)
		{
            if (obj is TestDisplay)
            {
                TestDisplay a = obj as TestDisplay;
                // Compares the displayed name, colour, visibility and required state, so displays
                // of different slots with the same values count as equal.
                return a.DisplayName == this.DisplayName && a.IconColor == this.IconColor && a.Visible == this.Visible && a.IsTestRequired == this.IsTestRequired;
            }
            else
                return base.Equals(obj);            
        }

        public void PropertyChanged()
        {
            OnPropertyChanged("DropDownVisible");
        }
    }
}

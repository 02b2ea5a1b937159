/*
 * Defines keypad view models: a KeyPad base whose ButtonList is rebuilt by calling the overridable
 * GetButtonList on every read, KeyPadButton entries that pair a command number with a relative
 * image path and sizes, and a comparer that treats buttons as equal when their Command matches.
 * Buttons made through CreateButton take the keypad's current BorderDimension and ImageDimension,
 * so those must be set before any button is created.
 */
using System;
using System.Collections.Generic;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.InspectionTest.Braketest {
    /// <summary>
    /// Only Command is compared and hashed, so two buttons with different images but the same
    /// command count as one, for example in Contains.
    /// </summary>
    public class KeyCompare : IEqualityComparer<KeyPadButton> {
        public bool Equals(KeyPadButton x, KeyPadButton y) {
            return x.Command == y.Command;
        }
        public int GetHashCode(KeyPadButton obj) {
            return obj.Command.GetHashCode();
        }
    }
    public class KeyPad : TelroZa.Core.ViewModels.ViewModelBase {
        public KeyPadButton ConnectionDefaultKey;
        public KeyPadButton NoConnectionDefaultKey;
        public int BorderDimension { get; set; }
        public int ImageDimension { get; set; }

        /// <summary>
        /// The base keypad has no buttons, and ButtonList calls this on each get, so what a keypad
        /// shows is whatever an override builds at the moment of the read.
        /// </summary>
        protected virtual IList<KeyPadButton> GetButtonList() { return new List<KeyPadButton>(); }

        public IList<KeyPadButton> ButtonList {
            get { return GetButtonList(); }
            set { }  //Must have, else might be a bug that does not show correct buttons
        }
        /// <summary>
        /// A call with no arguments binds here rather than to the constructor with defaulted
        /// parameters, so ConnectionDefaultKey and NoConnectionDefaultKey stay null.
        /// </summary>
        public KeyPad() {
            BorderDimension = 79;
            ImageDimension = 69;
        }
        public KeyPad(int borderDimension = 79, int imageDimension = 69) {
            BorderDimension = borderDimension;
            ImageDimension = imageDimension;
            // Both default keys use command -1 and are created after the sizes are assigned, so
            // they get the passed dimensions.
            ConnectionDefaultKey = CreateButton(-1, "empty.png");   // Location of default key
            NoConnectionDefaultKey = CreateButton(-1, "cross.png"); // Location of "cross" for lost connection
        }
        protected KeyPadButton CreateButton(int ACommand, string APath) {
            return new KeyPadButton(ACommand, APath, BorderDimension, ImageDimension);
        }
        /// <summary>
        /// ACommand2 becomes the button's CommandFeedback instead of reusing ACommand.
        /// </summary>
        protected KeyPadButton CreateButton(int ACommand, int ACommand2, string APath) {
            return new KeyPadButton(ACommand, ACommand2, APath, BorderDimension, ImageDimension);
        }
    }
    public class ButtonPressedEventArgs {
        public ButtonPressedEventArgs(int AID) {
            this.Command = AID;
        }
        public int Command { get; set; }
    }
    public class KeyPadButton : TelroZa.Core.ViewModels.NotifyPropertyBaseClass {
        public System.Uri ImageUriSource { get; set; }
        public int Command { get; set; }
        
        public int CommandFeedback { get; set; }
        public string Filename { get; set; }
        public int ImageDimension { get; set; }
        public bool NotifyOnPropertyChange { get; set; }

        /// <summary>
        /// Notification fires only when the value changes and NotifyOnPropertyChange is true; that
        /// flag defaults to false, so setting the size in the constructor raises nothing.
        /// </summary>
        private int borderDimension;
        public int BorderDimension {
            get { return borderDimension; }
            set {
                if (value != borderDimension) {
                    borderDimension = value;
                    if (NotifyOnPropertyChange) {
                        OnPropertyChanged("BorderDimension");
                    }
                }
            }
        }
        public KeyPadButton(int ACommand, string APath, int borderDimension, int imageDimension) {
            Filename = APath;
            Command = ACommand;
            // Feedback defaults to the command itself; the five-argument constructor overwrites it
            // afterwards.
            CommandFeedback = Command;
            ImageUriSource = new System.Uri(APath, System.UriKind.Relative);
            BorderDimension = borderDimension;
            ImageDimension = imageDimension;
        }
        public KeyPadButton(int ACommand, int ACommand2, string APath, int borderDimension, int imageDimension) : this(ACommand, APath, borderDimension, imageDimension) {
            CommandFeedback = ACommand2;
        }

    }
}

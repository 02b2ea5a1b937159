/*
 * Implements a composite input control. Bindable properties push each new value straight into a
 * named child control through static change callbacks. Each button or tap handler only reports an
 * eButtonClick through the ButtonClicked event rather than acting itself. WACMode changes the main
 * button's label only while Kind is Wac, so Kind must be set first. DecisionShowBackView and
 * DecisionShowLoadingView share the _show and _DecisionShowLoadingMode flags: while loading is on,
 * requests to show the back view are dropped, and both methods move keyboard focus on the front
 * entry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelroZa.Views.UserControls
{
    /// <summary>
    /// Selects the control's behaviour; of these values, only Wac is read in this file, by
    /// ShowWACMode.
    /// </summary>
    public enum eRennonorEntryKind
    {
        Standard = 0,
        Percentage,
        Integer,
        Interval,
        SmallInterval,
        HalfInterval,
        Duration,
        LargeDuration,
        Velocity,
        Speed,
        ULargeDuration,
        Date, Wac
    }

    /// <summary>
    /// WAC input modes, each shown as a label on btnShow by ShowWACMode; NONE is the default and
    /// shows the open arrow.
    /// </summary>
    public enum eWACInput
    {
        NONE,
        DB,
        SJ,
        A,
        B
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RennonorEntry : ContentView
    {
        #region "Properties"
        #region "BackView - 상단 설명"
        /// <summary>
        /// Bound TwoWay, yet nothing here sets Text from inside the control, so values only flow in
        /// to lblTitle.
        /// </summary>
        public static readonly BindableProperty TextProperty
            = BindableProperty.Create(nameof(Text), typeof(string), typeof(RennonorEntry), default(string), BindingMode.TwoWay, propertyChanged: OnTextPropertyChanged);

        public string Text 
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The callback runs on the new value, so a null Text clears the title.
            var ctl = (RennonorEntry)bindable;
            ShowText(ctl, newValue?.ToString());
        }

        private static void ShowText(RennonorEntry ae, string value)
        {
            ae.lblTitle.Text = value;
        }
        #endregion

        #region "FrontView 입력창 관련 정의"
        public static BindableProperty FrontTextProperty
            = BindableProperty.Create(nameof(FrontText), typeof(string), typeof(RennonorEntry), default(string), BindingMode.TwoWay, propertyChanged: OnFrontTextPropertyChanged);
        public string FrontText 
        {
            get { return (string)GetValue(FrontTextProperty); }
            set { SetValue(FrontTextProperty, value); }
        }

        private static void OnFrontTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctl = (RennonorEntry)bindable;
            // A null FrontText clears the label.
            ShowFrontText(ctl, newValue?.ToString());
        }
        private static void ShowFrontText(RennonorEntry ae, string value)
        {
            ae.lblValue.Text = value;
        }

        /// <summary>
        /// The callback turns the new bool into its string form and back, so vsFrontView.IsEnabled
        /// follows this value; DecisionShowLoadingView also writes vsFrontView.IsEnabled, and
        /// whichever runs last wins.
        /// </summary>
        public static readonly BindableProperty FrontIsEnabledProperty
            = BindableProperty.Create(nameof(FrontIsEnabled), typeof(bool), typeof(RennonorEntry), default(bool), BindingMode.TwoWay, propertyChanged: OnFrontIsEnabledPropertyChanged);

        public bool FrontIsEnabled
        {
            get { return (bool)GetValue(FrontIsEnabledProperty); }
            set { SetValue(FrontIsEnabledProperty, value); }
        }

        private static void OnFrontIsEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctl = (RennonorEntry)bindable;
            ShowFrontIsEnabled(ctl, newValue.ToString());
        }
        private static void ShowFrontIsEnabled(RennonorEntry ae, string value)
        {
            // A boxed bool's ToString gives "True" or "False", so only true enables the front
            // view.
            ae.vsFrontView.IsEnabled = value == bool.TrueString ? true : false;
        }
        #endregion

        #region "Button - 이용버튼"
        public static readonly BindableProperty WACModeProperty
            = BindableProperty.Create(nameof(WACMode), typeof(eWACInput), typeof(RennonorEntry), default(eWACInput), BindingMode.TwoWay, propertyChanged: OnWACModePropertyChanged);

        public eWACInput WACMode
        {
            get { return (eWACInput)GetValue(WACModeProperty); }
            set { SetValue(WACModeProperty, value); }
        }

        private static void OnWACModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctl = (RennonorEntry)bindable;
            ShowWACMode(ctl, (eWACInput)newValue);
        }

        private static void ShowWACMode(RennonorEntry ae, eWACInput value)
        {
            // Outside Wac kind the call changes nothing, leaving both the button text and _WACMode
            // as they were; since Kind is a plain property, a WACMode set before Kind becomes Wac
            // is never reapplied.
            if (ae.Kind == eRennonorEntryKind.Wac)
            {
                switch (value)
                {
                    case eWACInput.NONE: ae.btnShow.Text = "▼"; break;
                    case eWACInput.DB: ae.btnShow.Text = "D/B"; break;
                    case eWACInput.SJ: ae.btnShow.Text = "S/J"; break;
                    case eWACInput.A: ae.btnShow.Text = "A"; break;
                    // B does not show its name: the button becomes "■" only if it currently reads
                    // "B", otherwise "□".
                    case eWACInput.B: ae.btnShow.Text = ae.btnShow.Text == "B" ? "■" : "□"; break;
                }
                // _WACMode mirrors the bound value for the Wac kind and is the value
                // DecisionShowBackView checks.
                ae._WACMode = value;
            }
        }
        #endregion

        #region "BackView - 우측 버튼"
        public static readonly BindableProperty rv01BtnTextProperty
            = BindableProperty.Create(nameof(rv01BtnText), typeof(string), typeof(RennonorEntry), default(string), BindingMode.TwoWay, propertyChanged: Onrv01BtnTextPropertyChanged);

        public string rv01BtnText
        {
            get { return (string)GetValue(rv01BtnTextProperty); }
            set { SetValue(rv01BtnTextProperty, value); }
        }

        private static void Onrv01BtnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctl = (RennonorEntry)bindable;
            Showrv01BtnText(ctl, newValue?.ToString());
        }
        private static void Showrv01BtnText(RennonorEntry ae, string value)
        {
            ae.rv01btnShow.Text = value;
        }

        #endregion
        #endregion

        /// <summary>
        /// Not bindable, so changing it raises no callback; it only gates ShowWACMode.
        /// </summary>
        public eRennonorEntryKind Kind { get; set; } = eRennonorEntryKind.Standard;
       
        public eWACInput _WACMode { get; set; } = eWACInput.NONE;

        /// <summary>
        /// Reported by ButtonClicked: Open from the arrow button or a tap, Up when btnShow shows
        /// any other label, Down and Close from their buttons, rv from rv01btnShow.
        /// </summary>
        public enum eButtonClick
        {
            Open,
            Close,
            Up,
            Down,
            rv
        }

        #region "raw entry for decimal input"
        protected bool _check = false;
        protected string _entryText = "";
        protected int _keyNum1 = 46;    //period
        protected int _keyNum2 = 58;    //colon
        protected int _keyNum3 = 59;    //semicolon
        protected int _keyNum4 = 44;    //comma
        protected int _keyNum5 = 48;    //zero
        protected int _firstKeyNum = 0;
        protected int _secondKeyNum = 0;
        #endregion

        public RennonorEntry()
        {
            InitializeComponent();
            // InitControl runs after InitializeComponent so an override can already reach the
            // named child controls.
            InitControl();
        }

        #region "Event handler"
        /// <summary>
        /// 버튼 클릭시 BackView animation 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openButton_Clicked(object sender, EventArgs e)
        {
            // Dispatches on the button's current label: the arrow opens, a WAC label is first
            // reset to NONE and then opens, and any other label, such as the B squares, raises Up.
            if (btnShow.Text == "▼")
                ButtonClicked?.Invoke(this, eButtonClick.Open);
            else if (btnShow.Text == "D/B" || btnShow.Text == "S/J" || btnShow.Text == "A")
            {
                // If WACMode is already NONE the bindable setter raises no callback, and outside
                // Wac kind the callback changes nothing, so the text is reset directly below as
                // well.
                WACMode = eWACInput.NONE;
                btnShow.Text = "▼";
                ButtonClicked?.Invoke(this, eButtonClick.Open);
            }
            else
                ButtonClicked?.Invoke(this, eButtonClick.Up);
        }

        private void downButton_Clicked(object sender, EventArgs e)
        {
            ButtonClicked?.Invoke(this, eButtonClick.Down);
        }

        private void closeButton_Clicked(object sender, EventArgs e)
        {
            ButtonClicked?.Invoke(this, eButtonClick.Close);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ButtonClicked?.Invoke(this, eButtonClick.Open);
        }

        
        private void rv01btnShow_Clicked(object sender, EventArgs e)
        {
            ButtonClicked?.Invoke(this, eButtonClick.rv);
        }
        #endregion

        #region "Helper method"
        /// <summary>
        /// event handler delegate 정의
        /// </summary>
        public event EventHandler<eButtonClick> ButtonClicked;

        /// <summary>
        /// 컨트롤 초기화
        /// </summary>
        protected virtual void InitControl()
        {
        }

        /// <summary>
        /// True while the back view is shown; cleared at once on a hide request, even if loading
        /// mode is on.
        /// </summary>
        bool _show = false;

        /// <summary>
        /// 36-back 화면 노출 여부
        /// </summary>
        /// <param name="show"></param>
        public void DecisionShowBackView(bool show)
        {
            // Hiding always unfocuses the entry and clears _show, whatever follows.
            if (show == false)
            {
                _show = false;
                entryFront.Unfocus();
            }

            // A repeat show is skipped only in NONE mode; with a WAC mode set, showing again
            // reapplies position, visibility and focus.
            if ((_show == true) && (_WACMode == eWACInput.NONE) && show == true)
                return;

            // While loading mode is on, only hide requests get through. Example:
            // DecisionShowLoadingView(true) then DecisionShowBackView(true) leaves the back grid
            // hidden and _show unchanged.
            if (_DecisionShowLoadingMode == false || show == false)
            {
                var x = 0;
                // Both branches give 2000, so the back grid always ends at X 0, Y 2000.
                var y = show == true ? 2000 : 2000;

                // Assumes vsBackView's content is a Grid; any other content type makes the cast
                // throw.
                var backView = (Grid)vsBackView.Content;

                backView.TranslationX = x;
                backView.TranslationY = y;

                backView.IsVisible = show;
                _show = show;

                if(show == true)
                    entryFront.Focus();
            }

        }

        /// <summary>
        /// True while the loading indicator is shown; DecisionShowBackView reads it to block
        /// showing the back view.
        /// </summary>
        bool _DecisionShowLoadingMode = false;
        public void DecisionShowLoadingView(bool show)
        {
            // Focus returns to the entry on every hide call, before the duplicate check, so it
            // happens even when loading was already off.
            if (show == false)
                entryFront.Focus();

            // A repeated call with the same value stops here, so lbLoading is started or stopped
            // only on a real change.
            if (_DecisionShowLoadingMode == show)
                return;
            _DecisionShowLoadingMode = show;

            lbLoading.Start(show);
            lbLoading.IsVisible = show;

            // During loading the front view is disabled, the entry loses focus and the close
            // button is hidden; turning loading off re-enables the front view and shows the close
            // button again.
            vsFrontView.IsEnabled = !show;
            if (show == true)
                entryFront.Unfocus();

            btnClose.IsVisible = !show;
        }
        #endregion

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {

        }
    }
}

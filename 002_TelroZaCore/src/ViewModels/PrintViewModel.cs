/*
 * Turns lines of report text into an HTML preview for the selected brake system and fills in
 * user-defined print fields. Report lines are copied into printbuffer, either by SaveBuffer or by
 * the edit-fields command. The OK command then rebuilds Rows from that buffer. For each line it
 * calls the abstract ReplaceLabel and ReplaceValue for every field, can translate the line, calls
 * the AddData hook, and renders HtmlText through ListPrintTemplate. OnAppearing must run before OK
 * does anything, because it loads or creates the fields and sets IsReady.
 */
using TelroZa.Core.Enums;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.PrintTemplates;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.ViewModels.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public abstract class PrintViewModel : ViewModelBase, IPrintViewModel
    {
        protected const string fieldPrefix = "[";
        protected const string fieldSurfix = "]";

        protected readonly IDataService dataService;
        protected readonly INavigationService navigationService;

        private bool isBusy;
        /// <summary>
        /// Keeps the report text before any field substitution, so every OK run starts again from
        /// this text and not from rows that were already replaced.
        /// </summary>
        protected readonly List<string> printbuffer = new List<string>();
        private readonly ListPrintTemplate printTemplate = new ListPrintTemplate();
        private string htmlText = "";
        protected TSettings settings;
        /// <summary>
        /// Filters the stored fields read from the database and marks any field created here.
        /// </summary>
        protected BrakeSystemIdentifier RequestedBrakeSystem = BrakeSystemIdentifier.X200;
        protected string valueMarker = ": ";
        /// <summary>
        /// True only when SaveBuffer stored more than five lines.
        /// </summary>
        protected bool bufferSaved;

        public UserDefinedPrintFields Fields { get; } = new UserDefinedPrintFields();
        public ICommand EditFieldsCommand { get; internal set; }

        private void CreateFields()
        {
            // Numbers the fields from 1 to MaxFieldCount, which matches the No values that
            // GetField and ReadField look up.
            for (int fieldno = 0; fieldno < UserDefinedPrintFields.MaxFieldCount; fieldno++)
                Fields.Add(new UserDefinedPrintReportField(RequestedBrakeSystem, fieldno + 1));
        }

        private void ExecuteEditFieldsCommand()
        {
            // Copies Rows only when the buffer is empty. After an OK run, Rows holds text with the
            // fields already substituted, and copying it would overwrite the buffer that still has
            // the placeholders.
            if (printbuffer.Count == 0)
            {
                for (int n = 0; n < Rows.Count; n++)
                {
                    string str = Rows[n].LineOfText;
                    printbuffer.Add(str);
                }
            }

            navigationService.Navigate<BraketestPrintUDFSettingsViewModel>(Fields);
        }

        public string HtmlText
        {
            get
            {
                return htmlText;
            }
            set
            {
                htmlText = value;
                OnPropertyChanged(nameof(HtmlText));
            }
        }
        public string HtmlText2 { get; set; }

        public bool IsReady { get; protected set; }

        public PrintModel<RowModel> Rows { get; set; } = new PrintModel<RowModel>();
        public ObservableCollection<TablePrintModel> TableRows { get; set; } = new ObservableCollection<TablePrintModel>();

        public ICommand OKCommand { get; internal set; }
        public ReportType reportType { get; protected set; }
        protected string valuePrefix => valueMarker + "[";

        public PrintViewModel(IDataService dataService, INavigationService navigationService, TSettings settings) : base()
        {
            this.dataService = dataService;
            this.settings = settings;
            this.navigationService = navigationService;
            EditFieldsCommand = new RelayCommand(ExecuteEditFieldsCommand);
            OKCommand = new RelayCommand(ExecuteOKCommand);
            // Starts with a single placeholder row, so the check in OnAppearing for more than one
            // row does not re-run OK on the placeholder alone.
            SetNoDataText();
            SetPageCaption(Translate("_ReportPreview"));
        }

        /// <summary>
        /// Decodes &amp;lt; and &amp;gt; in the template output so that embedded markup, such as
        /// the &lt;p&gt;&lt;b&gt; line from SetNoDataText, renders as tags. It also removes CRLF
        /// pairs and collapses some blank-line and tab patterns.
        /// </summary>
        private string GenerateHtml()
        {
            printTemplate.Model = Rows;
            return (printTemplate.GenerateString()
                .Replace("&lt;", "<").Replace("&gt;", ">")
                .Replace("\r\n", "")
                .Replace("\n     \n     \n", "\n\n").Replace("\n\t\n", "")
                .Replace("\n\t<body>", "\n<body>"));
        }

        /// <summary>
        /// Returns false when no fields are stored for RequestedBrakeSystem, and OnAppearing then
        /// falls back to CreateFields.
        /// </summary>
        private async Task<bool> LoadFields()
        {
            Fields.Clear();
            IEnumerable<UserDefinedPrintReportField> collection = await dataService
                .Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa)
                .Where(e => e.BrakeSystem == RequestedBrakeSystem)
                .OrderBy(e => e.No)
                .ToListAsync();

            foreach (UserDefinedPrintReportField field in collection)
                Fields.Add(field);

            return Fields.Any();
        }

        /// <summary>
        /// Copies the ID, default label, default value and visibility from the stored field with
        /// the same No. If there is no such field, currentField is left unchanged.
        /// </summary>
        private async Task ReadField(UserDefinedPrintReportField currentField)
        {
            UserDefinedPrintReportField field = await dataService
                .Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa)
                .Where(fld => (fld.No == currentField.No) && (fld.BrakeSystem == RequestedBrakeSystem))
                .FirstOrDefaultAsync();

            if (field != null)
            {
                currentField.ID = field.ID;
                currentField.DefaultLabel = field.DefaultLabel;
                currentField.DefaultValue = field.DefaultValue;
                currentField.IsVisible = field.IsVisible;
            }
        }

        private void SetNoDataText()
        {
            string str = "NO DATA";
            int n = 10; // spaces on each side of "NO DATA"
            int n2 = 7; // "*" on each side
            // Gives 7 stars, 10 spaces, "NO DATA", 10 spaces and 7 stars, which is 41 characters
            // in all.
            str = new string('*', n2) + new string(' ', n) + str + new string(' ', n) + new string('*', n2);
            str = "\n\n\n" + "<p style = text-align:center;><b>" + str + "</b></p>";
            AddLine(str, 0);
            HtmlText = GenerateHtml();
        }

        protected virtual void AddData()
        {
        }

        protected virtual void ExecuteOKCommand()
        {
            // isBusy blocks a second run while one is in progress. In the code shown, IsReady
            // becomes true only in OnAppearing.
            if (!isBusy && IsReady)
            {
                isBusy = true;
                // Clears Rows first so that repeated OK runs do not pile up lines.
                Rows.Clear();
                for (int n = 0; n < printbuffer.Count; n++)
                {
                    string str = printbuffer[n];
                    // A one-line buffer, such as the NO DATA placeholder, goes through with no
                    // substitution and no translation.
                    if (printbuffer.Count > 1)
                    {
                        foreach (UserDefinedPrintReportField field in Fields)
                        {
                            // Each line gets the label replacement and then the value replacement
                            // for every field, in the order of Fields.
                            ReplaceLabel(ref str, field, Fields.Active);
                            ReplaceValue(ref str, field, Fields.Active);
                        }
                        if (Fields.Translate)
                        {
                            str = TranslateDanishToEnglish(str);
                        }
                    }
                    AddLine(str, 0);
                }
                // Hook for lines added after the buffered text; the base version adds nothing.
                AddData();
                HtmlText = GenerateHtml();
                isBusy = false;
            }
        }

        protected virtual string TranslateDanishToEnglish(string danishText)
        {
            return danishText;
        }

        /// <summary>
        /// packetno is stored as a string in Metadata; every call shown here passes 0.
        /// </summary>
        protected void AddLine(string textToAdd, int packetno = 0)
        {
            Rows.Add(new RowModel()
            {
                LineOfText = textToAdd,
                Metadata = packetno.ToString()
            });
        }

        /// <summary>
        /// Never returns null: if no stored field has this number, it returns a new default field
        /// for RequestedBrakeSystem.
        /// </summary>
        protected async Task<UserDefinedPrintReportField> GetField(int fieldNo)
        {
            UserDefinedPrintReportField field = await dataService
                .Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa)
                .Where(fld => (fld.No == fieldNo) && (fld.BrakeSystem == RequestedBrakeSystem))
                .FirstOrDefaultAsync();

            if (field == null)
                field = new UserDefinedPrintReportField(RequestedBrakeSystem, fieldNo);

            return field;
        }

        protected abstract bool ReplaceLabel(ref string sourceStr, UserDefinedPrintReportField field, bool active);

        protected abstract bool ReplaceValue(ref string sourceStr, UserDefinedPrintReportField field, bool active);

        /// <summary>
        /// Pads the shorter string with spaces to the length of the longer one. For example, "ab"
        /// and "abcd" become "ab  " and "abcd". str1 is padded first, so str2 is padded against the
        /// new length of str1.
        /// </summary>
        protected void PadToSameSize(ref string str1, ref string str2)
        {
            str1 = str1.PadRight(str2.Length);
            str2 = str2.PadRight(str1.Length);
        }

        /// <summary>
        /// Replaces only the first match at or after startpos. For example, with text "a[x]b[x]",
        /// startpos 4 and search "[x]", IndexOf returns 5 and the result is "a[x]b1" when replace
        /// is "1". startpos must be between 0 and the text length, or IndexOf throws.
        /// </summary>
        protected string ReplaceFirst(string text, int startpos, string search, string replace)
        {
            int pos = text.IndexOf(search, startpos);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Replaces the whole buffer with the current text of Rows.
        /// </summary>
        protected void SaveBuffer()
        {
            printbuffer.Clear();
            for (int n = 0; n < Rows.Count; n++)
            {
                string str = Rows[n].LineOfText;
                printbuffer.Add(str);
            }
            bufferSaved = (printbuffer.Count > 5);
        }

        public async override void OnAppearing()
        {
            base.OnAppearing();
            // Loads or refreshes the fields only when the page is pushed. On other arrivals it
            // keeps the Fields instance that was handed to the edit page.
            if (LastAction == NavigatorAction.push)
            {
                if (Fields.Count == 0)
                {
                    // If there are no user defined fields in the local copy, recreate them from the database
                    // When not found create them from scratch
                    if (!await LoadFields())
                        CreateFields();
                } else
                {
                    // Update the local copy with the data from the database, if that data exists
                    foreach (UserDefinedPrintReportField field in Fields)
                        await ReadField(field);
                }
                // Reads both flags from settings again on every push, so changes to the settings
                // take effect the next time the page is opened.
                Fields.Translate = settings.TranslatePrintToEnglish;
                Fields.Active = settings.UseX200DirectPrintFields;
            }
            IsReady = true;
            
            // More than one row means real report content and not the placeholder. Running OK
            // again applies any field edits made since the last run.
            if (Rows.Count > 1)
            {
                // re-Trigger OK
                ExecuteOKCommand();
            }
        }
    }

    /// <summary>
    /// One search string, its replacement, and a Tag flag; the Add overload sets Tag to false
    /// unless told otherwise.
    /// </summary>
    public class SearchReplaceElement
    {
        public string SearchStr;
        public string ReplaceStr;
        public bool Tag;
    }

    public class SearchReplaceList : List<SearchReplaceElement>
    {
        public void Add(string searchStr, string replaceStr, bool tag = false)
        {
            Add(new SearchReplaceElement() { SearchStr = searchStr, ReplaceStr = replaceStr, Tag = tag });
        }

        /// <summary>
        /// Compares the trimmed stored SearchStr with searchStr as given, which is not trimmed.
        /// Only the first match is updated, and the list stays unchanged if nothing matches.
        /// </summary>
        public void Replace(string searchStr, string replaceStr)
        {
            foreach (SearchReplaceElement element in this)
            {
                if (element.SearchStr.Trim() == searchStr)
                {
                    element.ReplaceStr = replaceStr;
                    break;
                }
            }
        }
    }
}

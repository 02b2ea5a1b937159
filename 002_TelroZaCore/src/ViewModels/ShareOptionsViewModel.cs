/*
 * Sets up report sharing: it reads user print fields, a web view and a report type from the
 * navigation parameter list, applies report-type defaults and installs a converter that fills
 * file-name templates from the fields. The share command saves the options.
 */
using TelroZa.Core.Enums;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.ViewModels.Interfaces;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class ShareOptionsViewModel : ViewModelBase
    {
        public object webView;
        public ICommand ShareCommand;
        public ShareOptions Options { get; set; }
        public UserDefinedPrintFields Fields;

        public ShareOptionsViewModel(NavigationParameter param, ShareOptions options)
        {
            var reportType = ReportType.Undefined;
            // The parameters are positional: fields at 0, web view at 1, report type at 2. Missing
            // entries stay unset, and the report type stays Undefined.
            var p = param.Param as ParamList;
            if (p != null) {
                if (p.Count >= 1)
                    Fields = (UserDefinedPrintFields)p[0];
                if (p.Count >= 2)
                    webView = p[1];
                if (p.Count >= 3)
                    reportType = (ReportType)p[2];
            }

            options.SetDefaults(reportType);
            options.NameConverterHandler = BrakeTestReportNameTemplateConverter;

            Options = options;
            ShareCommand = new RelayCommand(this.ExecuteShareCommand);

            SetPageCaption("_PrepareSharing", true, true);
        }

        /// <summary>
        /// Each "%n" is replaced with the trimmed value of field n, so "Test_%1" with field 1 "
        /// AB12 " gives "Test_AB12". Fields are applied in order.
        /// </summary>
        public string BrakeTestReportNameTemplateConverter(string template)
        {
            string result = template;

            if (Fields != null) {
                foreach (var field in Fields) {
                    result = result.Replace("%" + field.No.ToString(), field.Value?.Trim());
                }
            }

            return result;
        }

        void ExecuteShareCommand()
        {
            Options.Save();
        }

    }
}

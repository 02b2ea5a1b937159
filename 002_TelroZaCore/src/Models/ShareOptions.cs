using System;
using TelroZa.Core.AppControl;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// What a share (e-mail with an attached file) is sent with: subject, file name, To and CC and
    /// the kind of file. For a report, SetDefaults loads what was last saved for that report type
    /// and Save stores it again; the file name may then be a template that NameConverterHandler
    /// turns into the real name.
    /// </summary>
    public class ShareOptions
    {
        private string fileName = "";
        private ReportType reportType = ReportType.Undefined;

        public ShareOptions()
        {
        }

        public ShareOptions(string subject, string filename, string to, string cc, ShareFileType fileType)
        {
            Subject = subject;
            fileName = filename;
            ToEmail = to;
            CCEmail = cc;
            FileType = fileType;
        }

        public string Subject { get; set; } = "";

        /// <summary>
        /// The file name, passed through NameConverterHandler when one is set; setting it sets the
        /// name (or template) itself.
        /// </summary>
        public string FileName
        {
            get => NameConverterHandler == null ? fileName : NameConverterHandler(fileName);
            set => fileName = value;
        }

        public string ToEmail { get; set; } = "";

        public string CCEmail { get; set; } = "";

        public ShareFileType FileType { get; set; }

        public Func<string, string> NameConverterHandler { get; set; }

        /// <summary>
        /// Prepares the options for sharing a report of this type as a PDF: the subject, file name,
        /// To and CC saved last for the type, or the type's name as subject and file name when
        /// nothing was saved.
        /// </summary>
        public void SetDefaults(ReportType type)
        {
            reportType = type;
            FileType = ShareFileType.Pdf;

            TSetting subject = new TSetting(Key("Subject"), type.ToString());
            TSetting name = new TSetting(Key("FileName"), type + ".pdf");
            TSetting to = new TSetting(Key("To"), ToEmail);
            TSetting cc = new TSetting(Key("CC"), CCEmail);

            TSettings settings = CoreControl.appControl.Settings;
            settings.LoadSetting(subject);
            settings.LoadSetting(name);
            settings.LoadSetting(to);
            settings.LoadSetting(cc);

            Subject = subject.Value;
            fileName = name.Value;
            ToEmail = to.Value;
            CCEmail = cc.Value;
        }

        /// <summary>
        /// Stores subject, file name (as the template, not converted), To and CC for the report
        /// type given to SetDefaults.
        /// </summary>
        public void Save()
        {
            TSettings settings = CoreControl.appControl.Settings;
            settings.SaveSetting(new TSetting(Key("Subject"), Subject));
            settings.SaveSetting(new TSetting(Key("FileName"), fileName));
            settings.SaveSetting(new TSetting(Key("To"), ToEmail));
            settings.SaveSetting(new TSetting(Key("CC"), CCEmail));
            settings.Save();
        }

        private string Key(string name)
        {
            return "Share" + reportType + name;
        }
    }
}

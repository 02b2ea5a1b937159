/*
 * Turns raw printout bytes from a brake tester into report rows with simple HTML-style tags,
 * optional Danish-to-English translation, station lines and user-defined fields. ReceivePrintData
 * (live packets) and ReadPrintDemoData (recorded packets) both take CriticalLock and feed bytes to
 * ProcessData. ProcessData keeps its line state in fields, so a line may span packets. A 10-second
 * timer restarted by each packet closes the printout when no EOT byte arrives, and
 * DoAtEndOfTransmission then saves the buffer and runs the OK command. Subclasses decide where
 * sections start and how field lines are rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using Xamarin.Forms;

namespace TelroZa.Core.ViewModels
{
    public abstract class PrintViewModelBrakeTest : PrintViewModel
    {
        /// <summary>
        /// Used as a search key in DictDaEn.
        /// </summary>
        private const string startTranslation = "RAPPORT TIL BILINSPEKTION";
        private const string brandLabel = @"Brand";
        private const string fuelTypeLabel = @"Fuel type";
        private const string unitNumberLabel = @"Unit No.";

        /// <summary>
        /// Fires PrintOutDoneTick 10 s after the last Restart. While it runs, its Enabled state
        /// also stops ReceivePrintData from clearing a report that is still arriving.
        /// </summary>
        private readonly ThreadPoolTimerWrapper printoutDoneTimer;

        private bool braketestEnded;

        /// <summary>
        /// When true and the timer is idle, the next received packet calls Clear first. The
        /// constructor, Init, BraketestEnded, DoAtEndOfTransmission and a "Current Configuration"
        /// line set it; Clear resets it.
        /// </summary>
        private bool clearOnReceive;

        /// <summary>
        /// Becomes true once any byte at or above 'A' is processed; the X200 form-feed case and the
        /// extra blank row after the first row depend on it.
        /// </summary>
        private bool containsPlainText;
        private bool CR_line_ended;
        /// <summary>
        /// Length of textline just after the last carriage return, recorded while CR_line_ended is
        /// false.
        /// </summary>
        private int CR_line_start;
        private bool CR_line_started;
        private SearchReplaceList DictDaEn;
        /// <summary>
        /// Set by byte 4 and reset by Clear; lets PrintOutDoneTick skip end handling that
        /// ProcessData already did.
        /// </summary>
        private bool EndOfTransmission;
        /// <summary>
        /// Null until the field table has been counted once, after which the result is cached for
        /// the object's lifetime.
        /// </summary>
        private bool? fieldDataExist;
        /// <summary>
        /// Bytes swallowed since the last escape byte; a further escape resets it to 0.
        /// </summary>
        private int IgnoreCharCount;
        private bool IgnoreNextChar;

        /// <summary>
        /// Latches true at the first line containing "POWER STOW". It is only assigned while false
        /// and Clear does not touch it, so it stays true afterwards.
        /// </summary>
        private bool PowerStow;

        /// <summary>
        /// Number of the last accepted packet; a packet carrying the same number is dropped as a
        /// repeat.
        /// </summary>
        private byte transmissionPacketNo;

        private PrintPacketModus printModus;

        /// <summary>
        /// 0 while in the header section; IsNewSection raises it, and the 80-character wrap and
        /// station-line logic only act while it is 0.
        /// </summary>
        protected int sectionNo;
        /// <summary>
        /// Count of packets with a new number since the last Clear.
        /// </summary>
        protected int sessionPacketNo;

        /// <summary>
        /// Set by the first '_' byte and cleared, with "&lt;/u&gt;" appended, by the next byte that
        /// is not '_'.
        /// </summary>
        private bool UnderlineIsActive;
        private bool StationNameIsActive;
        /// <summary>
        /// Once true, header lines of sectionNo 0 are no longer added as rows.
        /// </summary>
        private bool StationNameInserted;

        /// <summary>
        /// Receives the number of every packet passed to ReceivePrintData, repeats included.
        /// </summary>
        public IList<int> PacketNoList = new List<int>();
        /// <summary>
        /// Line being built from incoming bytes; Clear starts it as "&lt;b&gt;".
        /// </summary>
        private string textline = "";

        /// <summary>
        /// Stored on Rows so the row list and this view model share one brake system value.
        /// </summary>
        public BrakeSystemIdentifier ActualBrakeSystem { get => Rows.Braketester; set => Rows.Braketester = value; }

        /// <summary>
        /// Setting true arms clearOnReceive and, if a printout is still in progress (timer
        /// running), raises PrintOutIsReadyEvent at once instead of waiting for the timer.
        /// </summary>
        public bool BraketestEnded
        {
            get
            {
                return braketestEnded;
            }
            set
            {
                braketestEnded = value;
                if (braketestEnded)
                {
                    clearOnReceive = true;
                    if (printoutDoneTimer.Enabled)
                        SignalPrintOutIsReady();
                }
            }
        }
        /// <summary>
        /// Serialises the async void entry points so two packets or a replay never run ProcessData
        /// on the shared line state at the same time.
        /// </summary>
        protected AsyncLock CriticalLock { get; } = new AsyncLock();

        /// <summary>
        ///     Gets the load print demo command.
        /// </summary>
        /// <value>The load print demo command.</value>
        public ICommand LoadPrintDemoCommand { get; internal set; }

        /// <summary>
        ///     Gets or sets the print packet mode.
        /// </summary>
        /// <value>The print packet mode.</value>
        public PrintPacketModus PrintModus
        {
            get => printModus;
            set
            {
                printModus = value;
                // RecordPrintDemoText depends on this mode, so its binding is refreshed here.
                OnPropertyChanged(nameof(RecordPrintDemoText));
            }
        }

        /// <summary>
        ///     Gets the record print demo command.
        /// </summary>
        /// <value>The record print demo command.</value>
        public ICommand RecordPrintDemoCommand { get; internal set; }

        /// <summary>
        ///     Gets the record print demo text.
        /// </summary>
        /// <value>The print demo text.</value>
        public string RecordPrintDemoText
        {
            get
            {
                if (PrintModus == PrintPacketModus.writedemo)
                    return "Stop recording print";
                return "Record print";
            }
        }

        /// <summary>
        /// Sets clearOnReceive so the first packet received starts a fresh report.
        /// </summary>
        public PrintViewModelBrakeTest(IDataService dataService, INavigationService navigationService, TSettings settings)
            : base(dataService, navigationService, settings)
        {
            reportType = ReportType.BrakeTest;
            RecordPrintDemoCommand = new RelayCommand(ExecuteRecordPrintDemoCommand);
            LoadPrintDemoCommand = new RelayCommand(ExecuteLoadPrintDemoCommand);
            // Five-argument TimeSpan with 10000 ms, i.e. 10 seconds.
            printoutDoneTimer = new ThreadPoolTimerWrapper(PrintOutDoneTick, new TimeSpan(0, 0, 0, 0, 10000));
            BuildDanishEnglishDictionary();
            Fields.Translate = settings.TranslatePrintToEnglish;
            Fields.Active = settings.UseX200DirectPrintFields;
            StationNameIsActive = settings.StationActiveAndExist;
            clearOnReceive = true;
        }

        /// <summary>
        ///     Occurs when [on end of transmission event].
        /// </summary>
        public event OnSignalEventHandler OnEndOfTransmissionEvent;

        /// <summary>
        ///     Occurs when [print out is ready event].
        /// </summary>
        public event OnSignalEventHandler PrintOutIsReadyEvent;

        /// <summary>
        /// Pairs are applied in insertion order by TranslateDanishToEnglish, so longer phrases such
        /// as "Bremsekraft forskel" are placed before their prefix "Bremsekraft" to be replaced
        /// first.
        /// </summary>
        private void BuildDanishEnglishDictionary()
        {
            DictDaEn = new SearchReplaceList();
            DictDaEn.Add("Dato", "Date");
            DictDaEn.Add("nr.", "no.");
            DictDaEn.Add("Side", "Page");
            DictDaEn.Add(startTranslation, "VEHICLE INSPECTION REPORT");
            DictDaEn.Add("Maks", "Max");
            DictDaEn.Add("Faktor", "Factor");
            DictDaEn.Add("Protokolnummer", "Protocol no.");
            DictDaEn.Add("Operatør", "Operator");
            DictDaEn.Add("Registreringsnummer", "Registration no.");
            DictDaEn.Add("Mærke", brandLabel);
            DictDaEn.Add("Registreringsår", "Year of registration");
            DictDaEn.Add("Klasse", "Class");
            DictDaEn.Add(" LASTBIL", "Truck");
            DictDaEn.Add(" BIL", "Car");
            DictDaEn.Add("LASTBIL  ", "Truck");
            DictDaEn.Add("BIL  ", "Car");

            DictDaEn.Add("Kalkulationsvægt Total", "Calculated total weight");
            DictDaEn.Add("Aksel", "Axle");
            // The search key begins with six spaces, so only that indented form is matched.
            DictDaEn.Add("      MÅLT", "LEFT  MEASURED  RIGHT");
            DictDaEn.Add("BEREGNET", "CALCULATED");
            // Empty replacement: padding in TranslateDanishToEnglish turns the matched phrase into
            // 17 spaces.
            DictDaEn.Add("PERSONBIL TYPE M1", "");

            DictDaEn.Add("Testvægt", "Test weight");
            DictDaEn.Add("Rullemodstand", "Rolling resistance");
            DictDaEn.Add("Ovalitet", "Ovality");
            DictDaEn.Add("ved bremsekraft", "at brake force");
            DictDaEn.Add("Bremsekraft forskel", "Brake force difference");
            DictDaEn.Add("Forskel i bremsekraft", "Brake force difference");
            DictDaEn.Add("Bremsekraftsfordeling  For / Bag", "Brake force distribution  Front / Rear");
            DictDaEn.Add("Bremsekraft", "Brake force");
            DictDaEn.Add("Pedaltryk", "Pedal pressure");
            DictDaEn.Add("PARKERINGSBREMSE", "PARKING BRAKE");
            DictDaEn.Add("Starttryk", "Start pressure");
            DictDaEn.Add("ved cylindertryk Px", "at cylinder pressure Px");
            DictDaEn.Add("Starttryk", "Start pressure");
            DictDaEn.Add("(Skive)", "(Disc)");
            DictDaEn.Add("(Tromle)", "(Drum)");

            DictDaEn.Add("Retardation ved totalvægt ved pedaltryk 50 daN", "Deceleration at total weight with pedal pressure of 50 daN");
            DictDaEn.Add("Retardation ved totalvægt ved pedaltryk 70 daN", "Deceleration at total weight with pedal pressure of 70 daN");
            DictDaEn.Add("Retardation ved totalvægt", "Deceleration at total weight");

            DictDaEn.Add("Anmærkninger", "Annotations");
        }
        /// <summary>
        /// Packet type ID under which demo packets are stored, deleted and read back.
        /// </summary>
        protected int PrintTypeID
        {
            get
            {
                if(ActualBrakeSystem == BrakeSystemIdentifier.X200)
                    return 70;
                else
                    return 70;
            }
        }

        /// <summary>
        /// Resets all per-report state before a new printout. Field flags are re-read from settings
        /// because POWER STOW handling can change those settings during a report. In writedemo
        /// mode, previously recorded packets for this brake system are deleted so the recording
        /// holds only the new printout.
        /// </summary>
        protected virtual void Clear()
        {
            BraketestEnded = false;
            bufferSaved = false;
            clearOnReceive = false;
            containsPlainText = false;
            EndOfTransmission = false;
            // ProcessData drops a line that is still exactly "<b>" while no rows exist, so this
            // prefix never yields an empty first row.
            textline = "<b>";
            Rows.Clear();
            sectionNo = 0;
            sessionPacketNo = 0;
            fieldLineNo = 1;
            HtmlText = "";
            Fields.Clear();
            Fields.Active = settings.UseX200DirectPrintFields;
            Fields.Translate = settings.TranslatePrintToEnglish;
            StationNameIsActive = settings.StationActiveAndExist;
            StationNameInserted = false;
            if(printModus == PrintPacketModus.writedemo)
                dataService.DeleteDemoPackets(RequestedBrakeSystem.ToString(), PrintTypeID);
        }
        private int fieldLineNo = 1;
        /// <summary>
        /// Adds one field per number from 1 to MaxFieldCount for RequestedBrakeSystem.
        /// </summary>
        private void CreateFields()
        {
            for (int i = 0; i < UserDefinedPrintFields.MaxFieldCount; i++)
                Fields.Add(new UserDefinedPrintReportField(RequestedBrakeSystem, i + 1));
        }

        /// <summary>
        /// Makes the next received packet start a new report, unless the timer is still running.
        /// </summary>
        public void Init()
        {
            clearOnReceive = true;
        }

        /// <summary>
        /// Non-X200 printouts are always saved and confirmed here. X200 printouts are only saved
        /// when the buffer is not already saved.
        /// </summary>
        private void DoAtEndOfTransmission()
        {
            if (BraketestEnded)
                clearOnReceive = true;

            if ((!bufferSaved) || (ActualBrakeSystem != BrakeSystemIdentifier.X200))
            {
                SaveBuffer();
                ExecuteOKCommand();
            }
        }

        private void DoOnEndOfTransmission()
        {
            if (OnEndOfTransmissionEvent != null)
                OnEndOfTransmissionEvent();
        }

        /// <summary>
        /// Switches to readdemo so later state changes know the data is a replay, then replays the
        /// stored packets.
        /// </summary>
        private void ExecuteLoadPrintDemoCommand()
        {
            PrintModus = PrintPacketModus.readdemo;
            ReadPrintDemoData();
        }

        /// <summary>
        /// Toggles recording; from readdemo it also switches to writedemo.
        /// </summary>
        private void ExecuteRecordPrintDemoCommand()
        {
            if (PrintModus == PrintPacketModus.writedemo)
                PrintModus = PrintPacketModus.normal;
            else
                PrintModus = PrintPacketModus.writedemo;
        }

        /// <summary>
        /// Counts rows for every brake system, not only RequestedBrakeSystem, and caches the answer
        /// in fieldDataExist.
        /// </summary>
        private async Task<bool> FieldDataExist()
        {
            if (!fieldDataExist.HasValue)
            {
                var count = await dataService.Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa).CountAsync();
                fieldDataExist = count > 0;
            }
            return fieldDataExist.Value;
        }
        /// <summary>
        /// Maps line numbers 2 to 6 to station settings; every other number yields an empty string.
        /// </summary>
        private string getStationLine(int lineNo)
        {
            switch(lineNo)
            {
                case 2: return settings.StationName;
                case 3: return settings.StationAddress;
                case 4: return settings.StationCity;
                case 5: return settings.StationPhone;
                case 6: return settings.StationWeb;
            }
            return "";
        }

        /// <summary>
        /// Overwrites the last row if it is blank, otherwise appends; with no rows nothing is
        /// inserted.
        /// </summary>
        private void InsertCRLine(string textToInsert)
        {
            if (Rows.Count >= 1)
            {
                if (Rows[Rows.Count - 1].LineOfText.Trim() == "")
                    Rows[Rows.Count - 1].LineOfText = textToInsert;
                else
                    AddLine(textToInsert, 0);
            }
        }
        /// <summary>
        /// Replaces Fields with the stored fields of RequestedBrakeSystem ordered by No and reports
        /// whether any were found.
        /// </summary>
        private async Task<bool> LoadFields()
        {
            Fields.Clear();
            var fieldlist = await dataService.Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa).Where(e => e.BrakeSystem == RequestedBrakeSystem).OrderBy(e=>e.No).ToListAsync();
            foreach (var e in fieldlist)
                Fields.Add(e);
            return Fields.Count > 0;
        }
        /// <summary>
        /// Runs on a thread-pool thread 10 s after the last packet. If no EOT byte ended the
        /// printout, it saves and confirms it here. It stops the timer before signalling so that
        /// Enabled is false afterwards.
        /// </summary>
        private void PrintOutDoneTick(object state)
        {
            if (!EndOfTransmission)
                DoAtEndOfTransmission();

            printoutDoneTimer.Stop();
            SignalPrintOutIsReady();
        }


        /// <summary>
        /// Interprets the bytes one at a time: control bytes drive line ends, tags and escapes,
        /// listed high bytes map to characters, and other printable bytes are appended. Rows are
        /// added only on line feed or form feed, so a partial line carries over to the next call.
        /// </summary>
        private async Task ProcessData(byte[] text, int textlen)
        {
            try
            {
                for (var i = 0; i < textlen; ++i)
                {
                    #region Ignore next character
                    // After an escape byte, up to five following bytes are dropped, the byte that
                    // ends the skip included; a 0 byte ends it early. Example: ESC a b c d e f
                    // drops a to e and processes f.
                    if (IgnoreNextChar)
                    {
                        IgnoreCharCount++;
                        if (text[i] == 0)
                            IgnoreNextChar = false;
                        else if (text[i] == 27)
                            IgnoreCharCount = 0;
                        else if (IgnoreCharCount < 5)
                            IgnoreNextChar = true;
                        else
                            IgnoreNextChar = false;
                        continue;
                    }
                    #endregion

                    // Closes the underline run before this byte is handled, so the tag ends in
                    // front of it.
                    if (UnderlineIsActive && text[i] != '_')
                    {
                        UnderlineIsActive = false;
                        textline += "</u>";
                    }
                    // Header lines of non-X200 printouts are wrapped: once textline, tags
                    // included, holds 80 characters, the current byte is overwritten in the array
                    // with a line feed and its own content is lost.
                    if ((sectionNo == 0) && (Rows.Count > 0) && (textline.Length == 80) && (ActualBrakeSystem != BrakeSystemIdentifier.X200))
                        text[i] = 10;

                    switch (text[i])
                    {
                        // Byte 15 is dropped.
                        case 15:
                            break;
                        case 27: // Ignore plot-characters
                            IgnoreNextChar = true;
                            IgnoreCharCount = 0;
                            break;


                        // Trailing spaces are trimmed before "\r"; the line feed branch later
                        // turns "\r\n" into "\n".
                        case 13:
                            textline = textline.TrimEnd();
                            textline += "\r";
                            if (!CR_line_ended)
                            {
                                CR_line_started = true;
                                CR_line_start = textline.Length;
                            }
                            break;


                        case 12: // Form feed
                        case 10:
                            // On X200, a form feed after plain text puts a "<h6>~</h6>" marker
                            // into the line without ending it. Otherwise a form feed right after a
                            // line end is skipped, and any other form feed acts as a line feed.
                            if (text[i] == 12)
                            {
                                if ((ActualBrakeSystem == BrakeSystemIdentifier.X200) && (containsPlainText))
                                {
                                    textline += "<h6>~</h6>";
                                    containsPlainText = false;
                                    break;
                                }
                                if ((textline.Length > 0) && (textline[textline.Length - 1] == '\n'))
                                {
                                    break; // Skip, when the line is already ended
                                }
                            }
                            #region New line log-section
                            string nextline = "";
                            // Ignores the "<b>" line that Clear leaves when nothing has been added
                            // yet.
                            if ((textline == "<b>") && (Rows.Count == 0))
                                break;
                            // A line holding only an underline opening tag is not emitted with it;
                            // the tag is moved to the start of the next line.
                            if (textline == "<u>")
                            {
                                nextline = textline;
                                textline = "";
                            }
                            textline += "\n";
                            textline = textline.Replace("\r\n", "\n");

                            // IsNewSection runs on the finished line. On X200, a section line with
                            // a colon after its first character is also rewritten by
                            // PrepareFields, which advances fieldLineNo.
                            if (IsNewSection(textline))
                            {
                                sectionNo++;
                                if ((ActualBrakeSystem == BrakeSystemIdentifier.X200) && (textline.IndexOf(':') > 0))
                                {
                                    textline = await PrepareFields(fieldLineNo, textline);
                                    fieldLineNo++;
                                }
                            }
                            if (TextLineHasFields(textline))
                            {
                                textline = await PrepareFields(fieldLineNo, textline);
                                fieldLineNo++;
                            }

                            // First POWER STOW line: if no stored fields exist yet, translation
                            // and direct fields are turned on in settings and three default labels
                            // are stored. DictDaEn then gets new LASTBIL and BIL texts, and the
                            // first row is translated again when more than one row exists.
                            if(!PowerStow )
                            {
                                PowerStow = textline.Contains("POWER STOW");
                                if(PowerStow)
                                {
                                    if (! await FieldDataExist())
                                    {
                                        Fields.Translate = true;
                                        settings.TranslatePrintToEnglish = true;
                                        settings.UseX200DirectPrintFields = true;
                                        SavePowerStowDefaultFields();
                                    }
                                    DictDaEn.Replace("LASTBIL", "Truck/Roller track");
                                    DictDaEn.Replace("BIL", "Car/Roller track");
                                    if (Fields.Translate && Rows.Count > 1)
                                        Rows[0].LineOfText = TranslateDanishToEnglish(Rows[0].LineOfText);
                                }
                            }

                            #region Overwrite log-rows, when CR was the last character to come
                            if ((CR_line_ended))
                            {
                                InsertCRLine(textline.Substring(CR_line_start));
                                textline = textline.Substring(0, CR_line_start);
                                CR_line_started = false;
                                CR_line_ended = false;
                                bufferSaved = false;
                            }
                            #endregion

                            // X200 header with station data: each header line after the first row
                            // is replaced by the station setting for the current row count. For
                            // example, with 2 rows the line becomes StationName; from 7 rows on it
                            // is empty.
                            if ((sectionNo == 0) && (Rows.Count > 0) && (StationNameIsActive) && (ActualBrakeSystem == BrakeSystemIdentifier.X200))
                            {
                                MyDebug.Write("overwritten line", textline);
                                textline = getStationLine(Rows.Count) +"\n";
                            }
                            // When exactly one row exists and plain text has been seen, an empty
                            // row is added before this line.
                            if((Rows.Count == 1) && (containsPlainText))
                            {
                                AddLine("\n", transmissionPacketNo);
                            }

                            // Once station lines are inserted (non-X200), later header lines are
                            // dropped until a new section begins.
                            if((!StationNameInserted) || (sectionNo > 0))
                                AddLine(textline, transmissionPacketNo);

                            if ((sectionNo == 0) && (Rows.Count > 0) && (StationNameIsActive) && (ActualBrakeSystem != BrakeSystemIdentifier.X200) && (!StationNameInserted))
                            {
                                string line;
                                bool LastWasEmpty = false;
                                for (int stnInd = 1; stnInd < 8; stnInd++)
                                {
                                    line = getStationLine(stnInd);
                                    bool thisIsEmpty = (line == "");
                                    if (!thisIsEmpty || !LastWasEmpty)
                                        AddLine("     " + line + "\n", transmissionPacketNo);
                                    LastWasEmpty = thisIsEmpty;
                                }
                                StationNameInserted = true;
                            }

                            #endregion
                            if (ActualBrakeSystem != BrakeSystemIdentifier.X200)
                                CR_line_started = false;
                            // Starts the next line empty or with the carried-over underline tag.
                            textline = nextline;
                            break;
                        case 14:
                            textline += "<b>";
                            break; // teksten skal være fed.
                        case 95:
                            if (UnderlineIsActive == false)
                            {
                                textline += "<u> ";
                                UnderlineIsActive = true;
                            }
                            else
                                textline += " ";
                            break;
                        case 16:
                            textline += "<u>";
                            break; // hele teksten skal være understreget
                        case 17:
                            // Short lines lose trailing spaces before the underline is closed.
                            if (textline.Length < 10)
                                textline = textline.TrimEnd();
                            textline += "</u>";
                            break; // slut på understregning
                        // High bytes listed here map to the characters shown; unlisted high bytes
                        // fall through to the default case.
                        case 248:
                            textline += "°";
                            break;
                        case 129:
                            textline += "ü";
                            break;
                        case 130:
                            textline += "é";
                            break;
                        case 132:
                            textline += "ä";
                            break;
                        case 134:
                            textline += "å";
                            break;
                        case 142:
                            textline += "Ä";
                            break;
                        case 143:
                            textline += "Å";
                            break;
                        case 145:
                            textline += "æ";
                            break;
                        case 146:
                            textline += "Æ";
                            break;
                        case 148:
                            textline += "ö";
                            break;
                        case 153:
                            textline += "Ö";
                            break;
                        case 154:
                            textline += "Ü";
                            break;
                        case 155:
                            textline += "ø";
                            break;
                        case 157:
                            textline += "Ø";
                            break;
                        case 160:
                            textline += "á";
                            break;
                        case 162:
                            textline += "ó";
                            break;
                        case 171:
                            textline += "|";
                            break;
                        case 174:
                            textline += "«";
                            break;
                        case 175:
                            textline += "»";
                            break;
                        case 225:
                            textline += "ß";
                            break;
                        case 253:
                            textline += "²";
                            break;
                        case 254:
                            textline += "%";
                            break;
                        // Only flags the end; DoAtEndOfTransmission runs after the whole buffer
                        // has been processed.
                        case 4: // EOT
                            EndOfTransmission = true;
                            break;
                        default:
                            // A byte cast to char gives the code point of the same number, so
                            // unlisted bytes 128 to 255 appear as U+0080 to U+00FF; remaining
                            // bytes below 32 are dropped.
                            if (text[i] >= 32) // Skip, if any control characters remains
                                textline += ((char) text[i]).ToString();
                            containsPlainText = containsPlainText || (text[i] >= 'A');
                            // These checks run after every appended byte, so the flags are set
                            // again on each byte while the line holds the text.
                            if (textline.Contains("Current Configuration"))
                                clearOnReceive = true;
                            if (textline.Contains("Configuration table"))
                                BraketestEnded = true;
                            break;
                    }
                }

                if (EndOfTransmission)
                {
                    DoAtEndOfTransmission();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Copies ID, default label, default value and visibility from the stored field with the
        /// same number and brake system; with no match the field is left unchanged.
        /// </summary>
        private async Task ReadField(UserDefinedPrintReportField currentField)
        {
            var fieldDefault = await dataService.Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa).
                Where(fld => (fld.No == currentField.No) && (fld.BrakeSystem == RequestedBrakeSystem)).FirstOrDefaultAsync();
            if (fieldDefault != null)
            {
                currentField.ID = fieldDefault.ID;
                currentField.DefaultLabel = fieldDefault.DefaultLabel;
                currentField.DefaultValue = fieldDefault.DefaultValue;
                currentField.IsVisible = fieldDefault.IsVisible;
            }
        }

        /// <summary>
        /// Creates fields 1, 4 and 5 with fixed labels, starts inserting each into the table and
        /// puts it into Fields in place of the entry with the same number. If Fields has no such
        /// entry, the in-memory list is unchanged.
        /// </summary>
        private void SavePowerStowDefaultFields()
        {
            void SetField(UserDefinedPrintReportField field)
            {
                for (int i = 0; i < Fields.Count; i++)
                {
                    if (Fields[i].No == field.No)
                    {
                        Fields[i] = field;
                        return;
                    }
                }
            }

            void SaveFieldLabel(int no, string label)
            {
                var field = new UserDefinedPrintReportField(RequestedBrakeSystem, no);
                field.DefaultLabel = label;
                dataService.InsertAsync(field);
                SetField(field);
            }

            SaveFieldLabel(1, unitNumberLabel);
            SaveFieldLabel(4, fuelTypeLabel);
            SaveFieldLabel(5, brandLabel);
        }

        /// <summary>
        /// Concatenates the stored packet bodies in list order and processes them as one batch.
        /// Example: bodies of 3 and 5 bytes give an 8-byte buffer with the second copied at offset
        /// 3. This path bypasses the timer, the repeat check and packet numbering.
        /// </summary>
        public async void ReadPrintDemoData()
        {
            using (await CriticalLock.LockAsync())
            {
                var packetlist = await dataService.GetDemoPacketListAsync(RequestedBrakeSystem.ToString(), PrintTypeID);
                var len = 0;
                foreach (var commpacket in packetlist)
                    len += commpacket.PacketBody.Length;

                var body = new byte[len];
                var pos = 0;
                foreach (var commpacket in packetlist)
                {
                    commpacket.PacketBody.CopyTo(body, pos);
                    pos += commpacket.PacketBody.Length;
                }
                Clear();
                await ProcessData(body, len);
            }
        }

        /// <summary>
        /// The packet number is the byte just before startindex, so startindex must be at least 1,
        /// and startindex plus lenindex must not exceed data.Length or Array.Copy throws. Clear and
        /// the timer restart happen before the repeat check, so packets 7, 7, 8 keep the timer
        /// alive three times but process only two bodies.
        /// </summary>
        public async void ReceivePrintData(byte[] data, int startindex, int lenindex)
        {
            using (await CriticalLock.LockAsync())
            {
                var textlen = lenindex;
                var text = new byte[textlen];

                var packetNo = data[startindex - 1];

                PacketNoList.Add(packetNo);

                if ((clearOnReceive) && (!printoutDoneTimer.Enabled))
                    Clear();

                printoutDoneTimer.Restart(); // Ensure that printoutDoneTimer triggers after 10 s.

                if (packetNo == transmissionPacketNo)
                    return;
                transmissionPacketNo = packetNo;

                sessionPacketNo++;

                // A packet whose start lies past the data is counted but carries no text.
                if (startindex >= data.Length)
                    return;

                Array.Copy(data, startindex, text, 0, textlen);

                // In recording mode each new packet body is stored with its number and an
                // equipment name derived from the brake system, for ReadPrintDemoData to replay.
                if (printModus == PrintPacketModus.writedemo)
                {
                    var commpacket = new DemoCommPacket();
                    commpacket.PacketTypeID = PrintTypeID;
                    commpacket.EquipmentName = ActualBrakeSystem == BrakeSystemIdentifier.X200 ? "X200" : "X010";
                    commpacket.PacketNo = transmissionPacketNo;
                    commpacket.PacketBody = text;
                    await dataService.AddDemoPacket(commpacket);
                }

                await ProcessData(text, textlen);
            }
        }
        /// <summary>
        /// Raises the event only when printbuffer has more than one entry.
        /// </summary>
        public void SignalPrintOutIsReady()
        {
            if (printbuffer.Count > 1)
                PrintOutIsReadyEvent?.Invoke();
        }

        /// <summary>
        /// Each search key and its replacement are space-padded to equal length so replacement
        /// keeps the text's column layout. For example, "Testvægt" is padded to 11 characters to
        /// match "Test weight" and is only found when followed by three spaces, while "Axle" is
        /// padded to "Axle " to replace "Aksel". Positions are looked up in the original text, but
        /// replacements accumulate in str. Tagged entries also pass a colon, padded to the length
        /// of valuePrefix plus the English text plus "]", to ReplaceFirst at that position.
        /// </summary>
        protected override string TranslateDanishToEnglish(string danishText)
        {
            string str = danishText;
            for (int ind = 0; ind < DictDaEn.Count; ind++)
            {
                string substr = DictDaEn[ind].SearchStr;
                string replace = DictDaEn[ind].ReplaceStr;
                substr = substr.PadRight(replace.Length);
                replace = replace.PadRight(substr.Length);

                int pos = danishText.IndexOf(substr);
                if (pos >= 0)
                {
                    str = str.Replace(substr, replace);
                    if (DictDaEn[ind].Tag)
                    {
                        replace = valuePrefix + DictDaEn[ind].ReplaceStr + "]";
                        substr = ":".PadRight(replace.Length);
                        str = ReplaceFirst(str, pos, substr, replace);
                    }
                }
            }
            return str;
        }
        /// <summary>
        /// Implemented by subclasses; the string and start position are passed by reference, so the
        /// subclass can change both.
        /// </summary>
        protected abstract void InsertField(UserDefinedPrintReportField field, ref string textLine, ref int startPos);

        #region Abstract methods
        /// <summary>
        /// Returning true increments sectionNo, which ends all header-only handling.
        /// </summary>
        protected abstract bool IsNewSection(string textline);
        /// <summary>
        /// Receives the running field line number and returns the line that replaces the input.
        /// </summary>
        protected abstract Task<string> PrepareFields(int lineNo, string textLine);

        protected abstract bool TextLineHasFields(string textLine);
        #endregion


        /// <summary>
        /// Deletes every stored UserDefinedPrintReportField of all brake systems, one row at a
        /// time.
        /// </summary>
        private async Task bie()
        {
            foreach (var f in await dataService.Table<UserDefinedPrintReportField>(BMConnectionTypes.TelroZa).ToListAsync())
                await dataService.DeleteAsync(f);
        }
    }
}

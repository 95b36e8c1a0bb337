/*
 * Holds the export settings for a PDF pack and one PrintQueueRow for each page layout in the
 * document. Every setting that feeds into file names (tag, timestamp, whether to include it, text
 * case and name composition) recomputes all row names through UpdateUniqueFileNameList before it
 * raises its own notification. That method also announces PdfCombinedFileName, which is recomputed
 * on every read. Issue purpose and generation options only raise a notification.
 */
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Language;
using Rhino;
using System.Text.RegularExpressions;

namespace TELSAZO.Pack.ViewModels
{
    internal class PackExportViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rows keep the order in which GetPageViews returns them, with no sorting, and progress
        /// starts at zero. The first names are computed while the tag is still null and the
        /// composition is at its default value.
        /// </summary>
        public PackExportViewModel(RhinoDoc doc)
        {
            _pqr = new ObservableCollection<PrintQueueRow>();
            var rpvs = doc.Views.GetPageViews();
            foreach (var rpv in rpvs)
                _pqr.Add(new PrintQueueRow(this, rpv) { Progress = 0.0f });
            UpdateUniqueFileNameList();
        }
        /// <summary>
        /// The time is captured once when the model is created, so every name shares it until
        /// Timestamp is set.
        /// </summary>
        private DateTime? timestamp = DateTime.Now;
        private bool include_time_stamp = true;
        private TextCaseOverride text_case_override = TextCaseOverride.NoOverride;
        private PdfGenerationOptions pdf_generation_options = PdfGenerationOptions.CombinedAndIndividual;
        private readonly ObservableCollection<PrintQueueRow> _pqr;
        /// <summary>
        /// First each row's base name comes from its layout. ToUniqueWithNumericSuffix then gives
        /// colliding names numeric suffixes, and the results are written back by index. The array
        /// must keep the row count and order for that index pairing to hold. A row whose name did
        /// not change raises no notification.
        /// </summary>
        public void UpdateUniqueFileNameList()
        {
            var rows = _pqr.ToList();
            string[] unique_names = new string[rows.Count];
            // When the timestamp is excluded, null is passed, so the layout builds its name
            // without a time part.
            var timeStamp = IncludeTimestamp ? timestamp : null;
            //get filename (unique)
            for (int i = 0; i < rows.Count; i++)
                unique_names[i] = rows[i].UniqueFileName = rows[i].Layout.GetFileNameWithoutExtension(Tag, timeStamp, TextCaseOverride, ExportFileNameComposure, SettingDefaults.FILE_NAME_PART_SEPARATOR);
            
            //if not unique add number suffix
            unique_names = unique_names.ToUniqueWithNumericSuffix();
            for (int i = 0; i < rows.Count; i++)
                rows[i].UniqueFileName = unique_names[i];
            OnPropertyChanged(nameof(PdfCombinedFileName));
        }
        
        public ObservableCollection<PrintQueueRow> PrintQueueRows => _pqr;
        public event PropertyChangedEventHandler PropertyChanged;
        private string tag;
        private PdfIssuePurpose pdf_issue_purpose;
        private ExportFileNameComposure export_file_name_composure;

        public PdfIssuePurpose PdfIssuePurpose
        {
            get => pdf_issue_purpose;
            set
            {
                // These equality guards skip recomputation and notification when the same value is
                // set again.
                if (pdf_issue_purpose == value)
                    return;
                pdf_issue_purpose = value;
                
                OnPropertyChanged();
            }
        }
        
        public ExportFileNameComposure ExportFileNameComposure
        {
            get => export_file_name_composure;
            set
            {
                if (export_file_name_composure == value)
                    return;
                export_file_name_composure = value;
                UpdateUniqueFileNameList();
                OnPropertyChanged();
            }
        }
        public PdfGenerationOptions PdfGenerationOptions
        {
            get => pdf_generation_options;
            set
            {
                if (pdf_generation_options == value)
                    return;
                pdf_generation_options = value;
                OnPropertyChanged();
            }
        }
        public TextCaseOverride TextCaseOverride
        {
            get => text_case_override;
            set
            {
                if (text_case_override == value)
                    return;
                text_case_override = value;
                UpdateUniqueFileNameList();
                OnPropertyChanged();
            }
        }
        public DateTime? Timestamp
        {
            get => timestamp;
            set
            {
                if (timestamp == value)
                    return;
                timestamp = value;
                UpdateUniqueFileNameList();
                OnPropertyChanged();
            }
        }
        public bool IncludeTimestamp
        {
            get => include_time_stamp;
            set
            {
                if (include_time_stamp == value)
                    return;
                include_time_stamp = value;
                UpdateUniqueFileNameList();
                OnPropertyChanged();
            }
        }

        public string Tag
        {
            get => tag;
            set 
            {
                if (tag != value)
                {
                    tag = value;
                    UpdateUniqueFileNameList();
                    OnPropertyChanged();
                }
            }
           
        }
        public string PdfCombinedFileName
        {
            get => GetPdfCombinedFileName();
        }
        /// <summary>
        /// Characters that match the pattern are removed from the project identifier and the tag,
        /// and each part passes through ToSafeFileName. Blank parts are dropped and the rest are
        /// joined with the separator before ".pdf" is added. With the parts P1, an empty tag, S2,
        /// DWG and Combined, and no timestamp, the result is P1, S2, DWG and Combined joined by the
        /// separator, plus ".pdf".
        /// </summary>
        public string GetPdfCombinedFileName()
        {            
            var regex = new Regex(SettingDefaults.REGEX_SAFE_FILE_CHARACTER_PATTERN);
            var doc_settings = ValreLixPlugIn.Instance.DocumentSettings;
            var prefix = (regex.Replace(doc_settings.GetProjectIdentifier() ?? string.Empty, string.Empty)).ToSafeFileName();
            var tag_content = (regex.Replace(Tag ?? string.Empty, string.Empty)).ToSafeFileName();
            var phase_code = (doc_settings.GetProjectPhaseCode()).ToSafeFileName(); 
            // Even when inclusion is on, a null Timestamp gives an empty part, which the blank
            // filter then drops.
            var timestamp_content = include_time_stamp ? (Timestamp?.ToString(SettingDefaults.FILE_DATE_FORMAT) ?? "") : string.Empty;
            var combined = Strings.Combined.ToSafeFileName();
            var pack_content_type = doc_settings.GetPackContentType().ToSafeFileName();
            //just want to do it as a single line but it's easier to read this way I think.
            //this is because o f doing multiple operations on pack_content_type to remove invalid characters becomes ugly, badly formatted code.            
            var parts = new List<string> { prefix, tag_content, phase_code, pack_content_type, combined, timestamp_content }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            string file_name = string.Join(SettingDefaults.FILE_NAME_PART_SEPARATOR.ToString(), parts) + ".pdf";
            // The case override is applied to the whole name, extension included, so Upper yields
            // ".PDF".
            switch (text_case_override)
            {
                case TextCaseOverride.Upper: return file_name.ToUpper();
                case TextCaseOverride.Lower: return file_name.ToLower();
                default: return file_name;
            }
        }
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

    }

}

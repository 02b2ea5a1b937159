/*
 * Field editor contract for one inspection field. The value can be text, a checkbox, a date or a
 * drop-down choice, each with its own visibility flag, plus comments and save or cancel commands.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IVIFieldViewModel : IViewModelBase
    {
        bool BoolData { get; set; }
        ICommand CancelCommand { get; }
        string CancelText { get; }
        string Comments { get; set; }
        string CommentsLabel { get; }
        string Data { get; set; }
        /// <summary>
        /// Receives the text by reference, so an implementation may replace the caller's string as
        /// well as returning a bool.
        /// </summary>
        bool OnDataTextChange(ref string value);
        DateTime ADate { get; set; }
        IEnumerable<FieldTypeItems> DropDownItems { get; }
        bool HasChanges { get; }
        bool IsCheckBoxVisible { get; }
        bool IsDatePickerVisible { get; }
        bool IsDropDownItemVisible { get; }
        bool IsTextValueVisible { get; }
        string Name { get; }
        ICommand SaveAndExitCommand { get; }
        string SaveText { get; }
        int SelectedDropDownIndex { get; set; }
        FieldTypeItems SelectedItem { get; set; }
        void ExitFieldWithWarning();
        Task InitializeViewModelAsync(ITAppControl appControl);
    }
}

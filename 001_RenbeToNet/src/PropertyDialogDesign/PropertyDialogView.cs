using System;
using System.Collections.Generic;
using BRARERIX.Ui;
using ImageSource;

namespace PropertyDialogDesign
{
    /// <summary>
    /// The view PropertyDialogController drives: it shows one row per property element, grouped
    /// by category and page, and reports the user's edits through its events.
    /// </summary>
    interface PropertyDialogView
    {
        /// <summary>
        /// Raised when the view wants its rows; the controller answers through the Add*Ctrl methods.
        /// </summary>
        event EventHandler<LoadEventArgs> LoadItems;

        /// <summary>
        /// Raised with the row view as sender when the user changed a value or pushed a button.
        /// </summary>
        event EventHandler<PropertyChangedEventArgs> PropertyValueChanged;

        /// <summary>
        /// Raised when the user asks for the device defaults.
        /// </summary>
        event EventHandler SetDefaultValuesClicked;

        /// <summary>
        /// Raised when the rows should be read back from the device.
        /// </summary>
        event EventHandler UpdateClicked;

        /// <summary>
        /// Raised when the view wants the header and description of an interface.
        /// </summary>
        event EventHandler<PropertyChangedEventArgs> DescriptionUpdate;

        /// <summary>
        /// Raised when the search text changed.
        /// </summary>
        event EventHandler<SearchEventArgs> SearchTextChanged;

        /// <summary>
        /// Every row the view holds.
        /// </summary>
        IEnumerable<PropertyElementRow> AllElements { get; }

        /// <summary>
        /// The category shown in front.
        /// </summary>
        string SelectedCategory { get; set; }

        /// <summary>
        /// Starts a batch of row changes.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Ends a batch of row changes.
        /// </summary>
        void EndUpdate();

        /// <summary>
        /// Removes every row and loads the rows again.
        /// </summary>
        void Reset();

        /// <summary>
        /// Lays out the rows after loading, with the categories in the given order first.
        /// </summary>
        void Updatelayout(IEnumerable<string> categories);

        /// <summary>
        /// Removes the rows of a category.
        /// </summary>
        void RemoveCategory(string category);

        /// <summary>
        /// Lays out one page again after rows were shown or hidden.
        /// </summary>
        void UpdateTableLayout(AccordionPage page);

        /// <summary>
        /// Adds a row for an absolute value.
        /// </summary>
        void AddAbsValueCtrl(string category, string page, string name, AbsoluetValueInterface itf, bool enabled, bool visible);

        /// <summary>
        /// Adds a row for an integer range value.
        /// </summary>
        void AddRangeCtrl(string category, string page, string name, RangeInterface itf, bool enabled, bool visible);

        /// <summary>
        /// Adds a row for a value chosen from a list of strings.
        /// </summary>
        void AddMapStringCtrl(string category, string page, string name, ListValueInterface itf, bool enabled, bool visible);

        /// <summary>
        /// Adds a row for an on/off switch.
        /// </summary>
        void AddSwitchCtrl(string category, string page, string name, SwitchInterface itf, bool enabled, bool visible);

        /// <summary>
        /// Adds a row for a push button.
        /// </summary>
        void AddButtonCtrl(string category, string page, string name, ButtonInterface itf, bool enabled, bool visible);
    }
}

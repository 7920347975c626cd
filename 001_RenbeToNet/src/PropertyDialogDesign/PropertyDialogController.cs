/*
 * Connects a property dialog view to a video capture device: it builds one control row per
 * property element, writes user edits back to the device, re-reads related rows, and supplies
 * names, pages, categories and help text. View_Load passes the properties to UpdateItems, which
 * orders each property's elements and hands them to AddElement. AddElement picks one interface per
 * element and asks the view for a matching control, whose Tag holds that interface. When a control
 * changes, View_PropertyValueChanged writes its value to the interface, then UpdateItem and
 * UpdateElementValues re-read the sibling elements of the same property through
 * UpdateControlValue. Names, pages and visibility rules come from the static Description, keyed by
 * brace-wrapped upper-case GUIDs, and go through localization resources with a pDlg_ prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ImageSource;

using System.Collections.Concurrent;
using System.Threading;
using BRARERIX.Ui.Controls;
using BRARERIX.Ui;
using System.Reflection;
using System.Windows.Forms;
using BRARERIX.Ui.Layout;
using Util;
using System.Text.RegularExpressions;

namespace PropertyDialogDesign
{
    /// <summary>
    /// Holds no controls of its own; every row it touches is found through View.AllElements and
    /// identified by the PropertyInterface stored in the row view's Tag.
    /// </summary>
    class PropertyDialogController
    {


        #region Members 

        public PropertyDialogView View { get; private set; }
        /// <summary>
        /// The device that supplies every interface, property list and the source that description
        /// expressions are evaluated against; either Reset overload replaces it.
        /// </summary>
        private VideoCaptureDevice icImagingControl1;
        /// <summary>
        /// Static, so one description is shared by all controllers; only the first constructor
        /// creates it, and the static name helpers below read it without a null check, so a
        /// controller must exist before they are called.
        /// </summary>
        public static PropertyDescription Description
        {
            get; private set;
        }
        /// <summary>
        /// Filled by AddIdentifier, mapping each generated resource key to the text it came from; a
        /// key already present is neither added nor printed again.
        /// </summary>
        Dictionary<string, string> Identifiers = new Dictionary<string, string>();
        private volatile bool _isRunning;

        #endregion

        /// <summary>
        /// Turns descriptions on, creates the shared Description if no earlier controller did, then
        /// wires up the view and device through Reset.
        /// </summary>
        public PropertyDialogController(PropertyDialogView view, VideoCaptureDevice ic)
        {
            DescriptionEnabled = true;
            if (Description == null)
            {
                Description = new PropertyDescription();
            }
            Reset(view, ic);
        }

        /// <summary>
        /// Stores the device and view and subscribes to the six view events. Handlers are only
        /// added here, never removed, so calling this again with the same view subscribes each
        /// handler a second time.
        /// </summary>
        public void Reset(PropertyDialogView view, VideoCaptureDevice ic)
        {
            this.icImagingControl1 = ic;

            this.View = view;
            this.View.LoadItems += View_Load;
            this.View.PropertyValueChanged += View_PropertyValueChanged;
            this.View.SetDefaultValuesClicked += View_SetDefaultValuesClicked;
            this.View.UpdateClicked += View_UpdateClicked;
            this.View.DescriptionUpdate += View_DescriptionUpdate;
            View.SearchTextChanged += View_SearchTextChanged;

        }

        /// <summary>
        /// Swaps the device but keeps the current view and its event subscriptions; the view's own
        /// Reset decides what gets cleared.
        /// </summary>
        public void Reset(VideoCaptureDevice device)
        {
            this.icImagingControl1 = device;
            View.Reset();
        }

        /// <summary>
        /// Fills in the header and description the view asked for; when descriptions are disabled,
        /// e keeps whatever values it already held.
        /// </summary>
        private void View_DescriptionUpdate(object sender, PropertyChangedEventArgs e)
        {
            PropertyInterface propertyInterface = e.Interface;


            if (DescriptionEnabled)
            {
                string header = string.Empty;
                string description = string.Empty;

                GetDescription(e.Interface, out header, out description);
                e.Header = header;
                e.Description = description;
            }
        }

       
        /// <summary>
        /// Re-reads every row from the device. Passing null as the sender to UpdateControlValue
        /// means no row is skipped, and the label's Enabled is copied afterwards because
        /// UpdateControlValue may have changed the control's Enabled.
        /// </summary>
        private void View_UpdateClicked(object sender, EventArgs e)
        {
            View.BeginUpdate();

            foreach (PropertyElementRow ctrlRow in View.AllElements)
            {
                PropertyInterface ctrlItf = (PropertyInterface)ctrlRow.View.Tag;

                ctrlRow.View.SuspendDrawing();

                UpdateControlValue(ctrlRow.View, null);
                ctrlRow.Label.Enabled = ctrlRow.View.Enabled;
                ctrlRow.View.ResumeDrawing();

            }
            View.EndUpdate();
        }

        private void View_SetDefaultValuesClicked(object sender, EventArgs e)
        {
            ResetProperties();
        }

        /// <summary>
        /// Writes a value the user changed in a control back to its interface, then refreshes the
        /// controls that depend on it. sender must be the view type that matches the interface
        /// kind; the cast sits before the try, so a mismatch throws to the caller. Exceptions from
        /// the write or the refresh are caught and ignored, so the description step at the end
        /// still runs.
        /// </summary>
        private void View_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyInterface propertyInterface = e.Interface;

            if (propertyInterface is ListValueInterface)
            {
                MapStringView mapControl = (MapStringView)sender;

                ListValueInterface def = (ListValueInterface)propertyInterface;

                try
                {
                    // Interfaces that are unavailable or read-only are left untouched, and nothing
                    // is refreshed.
                    if (def.Available && !def.ReadOnly)
                    {
                        def.Value = mapControl.Value;

                        // Refreshes the other rows of the same property, with no filter on view
                        // type.
                        UpdateItem(propertyInterface);
                    }
                }
                catch (Exception err)
                {

                }

            }
            else if (propertyInterface is AbsoluetValueInterface)
            {
                AbsoluteValueView control = (AbsoluteValueView)sender;

                AbsoluetValueInterface def = (AbsoluetValueInterface)propertyInterface;

                try
                {
                    if (def.Available && !def.ReadOnly)
                    {
                        def.Value = control.Value;

                        // Only range and absolute-value rows of the same property are refreshed,
                        // so a control showing the same value in the other form follows the
                        // change.
                        UpdateItem(propertyInterface, typeof(RangeValueView), typeof(AbsoluteValueView));
                    }
                }
                catch (Exception err)
                {

                }
            }
            else if (propertyInterface is SwitchInterface)
            {
                SwitchView control = (SwitchView)sender;

                SwitchInterface def = (SwitchInterface)propertyInterface;

                try
                {
                    if (def.Available && !def.ReadOnly)
                    {
                        def.Switch = control.Switch;

                        UpdateItem(propertyInterface);


                        // Switching Gain Auto can change the gain on the device, so the Gain Value
                        // range interface is looked up and the rows of the Gain property are
                        // re-read through it.
                        if ((def.Element.Property.ID == PropertyID.Gain) && (def.Element.ID == PropertyElementID.Auto))
                        {
                            RangeInterface def1 = icImagingControl1.FindInterface<RangeInterface>(PropertyID.Gain, PropertyElementID.Value);
                            if (def1 != null)
                            {
                                UpdateElementValues(def1);
                            }
                        }

                    }
                }
                catch (Exception err)
                {

                }

            }
            else if (propertyInterface is RangeInterface)
            {
                RangeValueView control = (RangeValueView)sender;

                RangeInterface def = (RangeInterface)propertyInterface;

                try
                {
                    if (def.Available && !def.ReadOnly)
                    {
                        def.Value = control.Value;

                        UpdateItem(propertyInterface, typeof(RangeValueView), typeof(AbsoluteValueView));
                    }
                }
                catch (Exception err)
                {

                }

            }
            else if (propertyInterface is ButtonInterface)
            {
                ButtonView control = (ButtonView)sender;

                ButtonInterface def = (ButtonInterface)propertyInterface;
                try
                {
                    if (propertyInterface.Available)
                    {
                        // Buttons have no value to write; after the push, every other row of the
                        // same property is re-read.
                        def.Push();
                        
                        UpdateElementValues(propertyInterface);
                    }
                }
                catch (Exception err)
                {

                }
            }

            // The description is looked up after every change, whether or not the write succeeded.
            if (DescriptionEnabled)
            {
                string header = string.Empty;
                string description = string.Empty;

                GetDescription(propertyInterface, out header, out description);
                e.Header = header;
                e.Description = description;
            }
            
        }

        // Enable or disable the description via this property
        public bool DescriptionEnabled { get; set; }

        /// <summary>
        /// A null item list means all of the device's properties. e.Elements is passed on as the
        /// ignore list for UpdateElements, and the view then lays out the categories named in the
        /// description.
        /// </summary>
        private void View_Load(object sender, LoadEventArgs e)
        {
            LocalizationManager.Resource = RenbeTo.Net.Localization.ResourceManager;

            List<Property> items = e.Items;
            if (items == null)
            {
                items = icImagingControl1.Properties.ToList();
            }

            UpdateItems(items, e.Elements);
            View.Updatelayout(Description.Categories);
        }

        /// <summary>
        /// Walks the description and feeds each category, property name, element name and page to
        /// AddIdentifier.
        /// </summary>
        private void CreateLOcalizationDict()
        {
            foreach (PropertyDescriptionNamespace.Property property in Description.Description)
            {
                AddIdentifier(property.Category);
                AddIdentifier(property.Name);
                foreach (Element element in property.Elements)
                {
                    AddIdentifier(element.Name);
                    AddIdentifier(element.Page);
                }
            }
        }

        /// <summary>
        /// Builds a resource key from str and prints it to the console as a resx data entry.
        /// Example: "Exposure, Auto" becomes "Exposure_ Auto", then the space is replaced, giving
        /// pDlg_Exposure__Auto. Null or empty input does nothing.
        /// </summary>
        private void AddIdentifier(String str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                String identifier = str;
                identifier = identifier.Replace("//", "_");
                identifier = identifier.Replace(",", "_");
                identifier = identifier.Replace("-", "_");
                identifier = "pDlg_" + identifier.Replace(" ", "_");

                if (!Identifiers.ContainsKey(identifier))
                {
                    Identifiers.Add(identifier, str);
                    Console.WriteLine("<data name=\"" + identifier + "\" xml:space=\"preserve\">");
                    Console.WriteLine("<value>" + str + "</value>");
                    Console.WriteLine("</data>");

                }
            }
        }
        /// <summary>
        /// Rebuilds the Search category from comma-separated terms, matched against property names,
        /// property IDs and element display names. Empty text leaves the view unchanged.
        /// </summary>
        private void View_SearchTextChanged(object sender, SearchEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Text))
            {

                // The length filter runs before trimming, so leading spaces count: in "ga, exp"
                // the term "ga" is dropped while " exp" is kept and later trimmed to "exp".
                String[] searchTxts = e.Text.Split(',').Where(text => text.Length >= 3).ToArray();                
                // The old Search category is removed before the new one is built, even when no
                // term survives the filter.
                View.RemoveCategory("Search");

                for (int index = 0; index < searchTxts.Length; index++)
                    searchTxts[index] = searchTxts[index].Trim().ToLower();

                var ItemList = icImagingControl1.Properties.ToList();
                if(ItemList.Count > 0)
                {  
                    List<Property> query = new List<Property>();

                    foreach (var item in ItemList)
                                {
                                    string itemName0 = item.Name.ToLower();
                                    string itemName1 = item.ID.ToString().ToLower();
                                    // A match on the property name or ID adds the property once
                                    // and skips checking its elements.
                                    if (searchTxts.Any(c => !string.IsNullOrEmpty(c.ToString()) && (itemName0.Contains(c.ToString()) || itemName1.Contains(c.ToString()))))
                                    {
                                        query.Add(item);
                                        continue;
                                    }
                                    // Otherwise, the first element whose display name contains a
                                    // term adds the property, and the loop stops so the property
                                    // is not added twice.
                                    foreach (PropertyElement itemElement in item.Elements)
                                    {
                                        string itemElementName = GetElementName(itemElement).ToLower();
                                        if (searchTxts.Any(c => !string.IsNullOrEmpty(c.ToString()) && itemElementName.Contains(c.ToString())))
                                        {
                                            query.Add(item);
                                            break;
                                        }
                                    }
                                }

                                // Matches go into a Search category through the same path
                                // View_Load uses, with no elements ignored; each element keeps its
                                // own page name.
                                this.UpdateItems(query, null,"Search");
                                View.SelectedCategory = "Search";
                            
                }
            }
        }


        public void UpdateElementValues(PropertyInterface itf, params Type[] types)
        {
            UpdateElementValues(itf, false, types);
        }
        /// <summary>
        /// Re-reads the rows that belong to the same property as itf. The row tagged with itf is
        /// skipped unless UpdateSelf is set. types filters by view type: an empty array allows
        /// every row, a non-empty array allows only views assignable to one of the types, and null
        /// allows none.
        /// </summary>
        public void UpdateElementValues(PropertyInterface itf, bool UpdateSelf, params Type[] types)
        {
            View.BeginUpdate();

            // Drawing is suspended only when the view is a WinForms control; BeginUpdate and
            // EndUpdate bracket the whole pass either way.
            if (View is System.Windows.Forms.Control)
            {
                WinnFormsUtil.SuspendDrawing((System.Windows.Forms.Control)View);
            }

            // Saved here and restored at the end, so showing or hiding rows does not leave a
            // different category selected.
            string selCat = View.SelectedCategory;

            // Rows are matched against this list by element identity.
            List<PropertyElement> itemElements = itf.Element.Property.Elements.OfType<PropertyElement>().ToList();

            List<AccordionPage> updatedPages = new List<AccordionPage>();

            foreach (var ctrlRow in View.AllElements)
            {
                PropertyInterface ctrlItf = (PropertyInterface)ctrlRow.View.Tag;

                if (UpdateSelf || ctrlItf != itf)
                {
                    if (itemElements.Any(e => e == ctrlItf.Element))
                    {
                        if (((types != null) && (types.Length == 0)) || ((types != null) && types.Any(t => t.IsAssignableFrom(ctrlRow.View.GetType()))))
                        {
                            bool available = true;


                            AccordionPage page = (AccordionPage)ctrlRow.Page;
                            // Each page's content holds the layout table as its first control; a
                            // row's label sits in column 0 and its value control in column 1, at
                            // RowIndex.
                            TableLayoutPanel table = (TableLayoutPanel)page.Content.Controls[0];

                            // The description's visibility rule is evaluated again against the
                            // device source; a row without a rule keeps its visibility and counts
                            // as available.
                            var expr = GetVisibleExpression(ctrlItf.Element);

                            if (expr != null)
                            {
                                available = expr.Eval(icImagingControl1.Source);

                                PropertyLabel label = (PropertyLabel)table.GetControlFromPosition(0, ctrlRow.RowIndex);
                                Control valueCtrl = table.GetControlFromPosition(1, ctrlRow.RowIndex);
                                // Visibility changes only when it differs from the label's current
                                // state, and each page changed this way is recorded once for a new
                                // layout.
                                if (available != label.Visible)
                                {
                                    label.Visible2 = available;
                                    valueCtrl.Visible = available;
                                    if (!updatedPages.Contains(page))
                                    {
                                        updatedPages.Add(page);
                                    }
                                }
                            }

                            // Hidden rows are not refreshed. When UpdateSelf is set, null is
                            // passed so that UpdateControlValue does not skip the row tagged with
                            // itf.
                            if (available)
                            {
                                UpdateControlValue(ctrlRow.View, UpdateSelf ? null : itf);
                            }

                            ctrlRow.Label.Enabled = ctrlRow.View.Enabled;
                        }
                    }
                }
            }

            // Each changed page is laid out again once, after all rows are processed.
            foreach (AccordionPage page in updatedPages)
            {
                View.UpdateTableLayout(page);
            }
            View.SelectedCategory = selCat;

            if (View is System.Windows.Forms.Control)
            {
                WinnFormsUtil.ResumeDrawing((System.Windows.Forms.Control)View);
            }

            View.EndUpdate();

        }

        /// <summary>
        /// Update the control that manipulates a given interface.
        /// </summary>
        /// <param name="itf">The given interface.</param>
        /// <param name="types">List of types. If present, only controls of the given types are updated.</param>
        public void UpdateItem(PropertyInterface itf, params Type[] types)
        {
            Property itemSelf = itf.Element.Property;

            IEnumerable<PropertyElement> itemElements = itemSelf.Elements;

            // UpdateSelf is false here, so the row tagged with itf is not re-read, only its
            // siblings.
            UpdateElementValues(itf, types);
        }


        public void UpdateItemExternal(PropertyInterface itf, params Type[] types)
        {
            Property itemSelf = itf.Element.Property;

            IEnumerable<PropertyElement> itemElements = itemSelf.Elements;
            // UpdateSelf is true, so the row tagged with itf is re-read along with its siblings.
            UpdateElementValues(itf, true, types);
        }

        ConcurrentQueue<InterfaceUpdateItem> _updateQueue = new ConcurrentQueue<InterfaceUpdateItem>();

        /// <summary>
        /// Pairs an interface with a value; this is the element type of _updateQueue.
        /// </summary>
        private class InterfaceUpdateItem
        {
            public PropertyInterface Interface { get; set; }
            public Object Value { get; set; }
        }

        private void UpdateItemsThread()
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            new Thread(() =>
            {
                InterfaceUpdateItem item;

                while (_updateQueue.TryDequeue(out item))
                {
                	
                }
            });
            _isRunning = false;
        }


        // Update the control.
        // ctrl The control that should be updated.
        // sender The interface which sent the changed event. Nothing will force an update, the control's own interface skips it.
        public void UpdateControlValue(PropertyInterfaceView ctrl, PropertyInterface sender)
        {
            // The row's interface comes from the view's Tag; a view without one, or the view whose
            // interface raised the change, is left alone.
            PropertyInterface itf = (PropertyInterface)ctrl.Tag;
            if (itf == null || itf == sender)
            {
                return;
            }

            // Refreshes the interface from the device before its state is read.
            itf.Update();

            // A control is enabled only when its interface is available and writable and, if the
            // description has an availability rule, that rule holds for the device source.
            bool available = itf.Available && !itf.ReadOnly;

            var expr = GetAvailableExpression(itf.Element);
            if (expr != null)
            {
                available = available && expr.Eval(icImagingControl1.Source);
            }

            if (available != ctrl.Enabled)
                ctrl.Enabled = available;

            // Exactly one branch runs, chosen by interface kind; ctrl must be the matching view
            // type, and ButtonInterface rows get no value here. A value is copied only when it
            // differs, and a failing read or write is caught and ignored.
            if (itf is ListValueInterface)
            {
                ListValueInterface li = (ListValueInterface)itf;

                MapStringView control = (MapStringView)ctrl;

                try
                {
                    if (control.Value != li.Value)
                    {
                        control.Value = li.Value;
                    }
                }
                catch (Exception err)
                {
                    
                }

            }
            else if (itf is AbsoluetValueInterface)
            {
                AbsoluetValueInterface avi = (AbsoluetValueInterface)itf;

                AbsoluteValueView control = (AbsoluteValueView)ctrl;

                try
                {
                    if (control.Value != avi.Value)
                    {
                        control.Value = avi.Value;
                    }
                }
                catch (Exception err)
                {
                }
            }
            else if (itf is SwitchInterface)
            {
                SwitchInterface sw = (SwitchInterface)itf;

                SwitchView control = (SwitchView)ctrl;

                try
                {
                    if (control.Switch != sw.Switch)
                    {
                        control.Switch = sw.Switch;
                    }
                }
                catch (Exception err)
                {
                }
            }
            else if (itf is RangeInterface)
            {
                RangeInterface mi = (RangeInterface)itf;

                RangeValueView control = (RangeValueView)ctrl;

                try
                {
                    if (control.Value != mi.Value)
                    {
                        control.Value = mi.Value;
                    }
                }
                catch (Exception err)
                {

                }
            }

            // Reached on every path past the early return, button rows included.
            ctrl.Update();
        }

        #region Description Methods  

        /// <summary>
        /// returns description key. (Property guid + '_' + Element guid)
        /// </summary>
        private string GetDescKey(PropertyInterface itf)
        {
            // Both GUIDs are wrapped in braces and upper-cased, and description IDs are
            // upper-cased before comparing. An empty string comes back unless the description
            // holds both the property and the element.
            string itemStr = "{" + itf.Element.Property.Guid.ToString().ToUpper() + "}";
            string elementStr = "{" + itf.Element.Guid.ToString().ToUpper() + "}";

            string itemDescStr = "{" + itf.Element.Property.Guid.ToString().ToUpper() + "}";

            PropertyDescriptionNamespace.Property item = Description.Description.FirstOrDefault(c => c.ID.ToUpper() == itemStr);

            if (item != null)
            {
                PropertyDescriptionNamespace.Element element = item.Elements.FirstOrDefault(e => e.ID.ToUpper() == elementStr);

                if (element != null)
                {
                    return itemStr + "_" + elementStr;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Starts from the header and description text in the shared description, then lets the
        /// resource strings keyed pDlg_Header_{PROP}_{ELEM} and pDlg_Desc_{PROP}_{ELEM} replace
        /// them when they are non-empty. If the description has no entry, or descriptions are
        /// disabled, both outputs are empty.
        /// </summary>
        private void GetDescription(PropertyInterface itf, out String header, out String desc)
        {
            string header1 = String.Empty;
            string description1 = String.Empty;

            if (DescriptionEnabled)
            {
                string itemStr = "{" + itf.Element.Property.Guid.ToString().ToUpper() + "}";

                PropertyDescriptionNamespace.Property item = Description.Description.FirstOrDefault(c => c.ID.ToUpper() == itemStr);

                if (item != null)
                {
                    string elemStr = "{" + itf.Element.Guid.ToString().ToUpper() + "}";

                    PropertyDescriptionNamespace.Element element = item.Elements.FirstOrDefault(e => e.ID.ToUpper() == elemStr);

                    if (element != null)
                    {
                        header1 = (element.Header == null) ? String.Empty : element.Header;
                        description1 = (element.Description == null) ? String.Empty : element.Description;

                        string headerKey = string.Format("pDlg_Header_{0}_{1}", itemStr.ToUpper(), elemStr.ToUpper());
                        string descKey = string.Format("pDlg_Desc_{0}_{1}", itemStr.ToUpper(), elemStr.ToUpper());

                        // The resource manager is assigned again before each pair of lookups, not
                        // only in View_Load.
                        LocalizationManager.Resource = RenbeTo.Net.Localization.ResourceManager;

                        string localized = LocalizationManager.GetString(headerKey);
                        string localized2 = LocalizationManager.GetString(descKey);
                        if (!string.IsNullOrEmpty(localized))
                        {
                            header1 = localized;
                        }

                        if (!string.IsNullOrEmpty(localized2))
                        {
                            description1 = localized2;
                        }
                    }
                }
            }

            header = header1;
            // Runs of two or more spaces are removed entirely rather than shortened to one: "Sets
            // the gain" becomes "Setsthe gain".
            desc = Regex.Replace(description1, "[ ]{2,}", String.Empty);
        }
        #endregion
        /// <summary>
        /// Properties whose category is Virtual get no rows; every other property goes to
        /// UpdateElements with the same ignore list, category and page.
        /// </summary>
        private void UpdateItems(List<ImageSource.Property> items, List<ImageSource.PropertyElementID> elements = null,string category = null, string page = null)
        {
            foreach (var item in items)
            {
                if (item.Category == "Virtual")
                {
                    continue;
                }
                else
                {
                    UpdateElements(item, elements,category,page);
                }
            }
        }

        /// <summary>
        /// Adds an item's elements in a fixed order: Auto, then Once, then MomentaryAction, then
        /// the rest through AddElements. These three are added even when they appear in ignore, and
        /// are then put on the local list so AddElements does not add them again. The caller's list
        /// is copied and never changed.
        /// </summary>
        private void UpdateElements(Property item, List<PropertyElementID> ignore, string category = null, string page = null)
        {
            List<PropertyElementID> ignoreList = new List<PropertyElementID>();

            if (ignore != null)
            {
                ignoreList.AddRange(ignore.ToArray());
            }

            var autovalueElement = item.Elements.FirstOrDefault(e => e.ID == PropertyElementID.Auto);
            if (autovalueElement != null)
            {
                ignoreList.Add(autovalueElement.ID);
                AddElement(autovalueElement, category, page);
            }

            var onceElement = item.Elements.FirstOrDefault(e => e.ID == PropertyElementID.Once);
            if (onceElement != null)
            {
                ignoreList.Add(onceElement.ID);
                AddElement(onceElement, category, page);
            }

            var pushElement = item.Elements.FirstOrDefault(e => e.ID == PropertyElementID.MomentaryAction);
            if (pushElement != null)
            {
                ignoreList.Add(pushElement.ID);
                AddElement(pushElement, category, page);
            }
            AddElements(item, ignoreList, category, page);
        }

        private void AddElements(Property item, List<PropertyElementID> ignoreList, string category = null, string page = null)
        {
            var elements = item.Elements;

            // When both white-balance elements exist and neither is ignored, blue is added before
            // red; both are then ignored so the loop below does not add them again.
            var white = ignoreList.Contains(PropertyElementID.WhiteBalanceRed) ? null : elements.FirstOrDefault(e => e.ID == PropertyElementID.WhiteBalanceRed);
            var whiteb = ignoreList.Contains(PropertyElementID.WhiteBalanceBlue) ? null : elements.FirstOrDefault(e => e.ID == PropertyElementID.WhiteBalanceBlue);

            if (white != null && whiteb != null)
            {
                AddElement(whiteb, category, page);
                AddElement(white, category, page);
                ignoreList.Add(PropertyElementID.WhiteBalanceRed);
                ignoreList.Add(PropertyElementID.WhiteBalanceBlue);
            }


            // The remaining elements keep the order of item.Elements.
            foreach (var element in elements)
            {
                if (!ignoreList.Contains(element.ID))
                    AddElement(element, category, page);
            }
        }

        /// <summary>
        /// Evaluates the description's visibility and availability rules, takes category and page
        /// from the helpers when they are not given, and asks the view for one control. Interfaces
        /// are tried in a fixed order (absolute value, range, list, switch, button), and only the
        /// first one found produces a control; an element with none of them gets no row.
        /// </summary>
        private void AddElement(PropertyElement element,string category = null,string page = null)
        {
            bool visible = true;
            var expr = GetVisibleExpression(element);
            if (expr != null)
            {
                visible = expr.Eval(icImagingControl1.Source);
            }

            bool available = true;
            expr = GetAvailableExpression(element);
            if (expr != null)
            {
                available = expr.Eval(icImagingControl1.Source);
            }

            if (string.IsNullOrEmpty(category))
            {
                category = GetCategoryName(element.Property);
            }
            if (string.IsNullOrEmpty(page))
            {
                page = GetPageName(element);
            }
            string name = GetElementName(element);

            var interfaceAbsVal = (AbsoluetValueInterface)element.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.AbsoluteValue);
            if (interfaceAbsVal != null)
            {
                // The control starts enabled only if the interface is available and the
                // availability rule holds.
                View.AddAbsValueCtrl(category, page, name, interfaceAbsVal, interfaceAbsVal.Available & available, visible);
                return;
            }

            var interfaceRange = (RangeInterface)element.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.Range);
            if (interfaceRange != null)
            {
                View.AddRangeCtrl(category, page, name, interfaceRange, interfaceRange.Available & available, visible);
                return;
            }

            var interfaceListVal = (ListValueInterface)element.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.ListValue);
            if (interfaceListVal != null)
            {
                View.AddMapStringCtrl(category, page, name, interfaceListVal, interfaceListVal.Available & available, visible);
                return;
            }

            var interfaceSwitch = (SwitchInterface)element.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.Switch);
            if (interfaceSwitch != null)
            {
                View.AddSwitchCtrl(category, page, name, interfaceSwitch, interfaceSwitch.Available & available, visible);
                return;
            }

            var buttonItf = (ButtonInterface)element.Interfaces.FirstOrDefault(i => i.ID == PropertyInterfaceID.Button);
            if (buttonItf != null)
            {
                View.AddButtonCtrl(category, page, name, buttonItf, buttonItf.Available & available, visible);
                // The new row is found by its Tag, and its caption comes from GetButtonName.
                var row = View.AllElements.FirstOrDefault(E => E.View.Tag == buttonItf);
                if (row != null)
                {
                    var button = row.View as ButtonControl;
                    if (button != null)
                    {
                        button.Text = GetButtonName(buttonItf.Element);
                    }
                }
            }
        }

        /// <summary>
        /// Finds an element's description entry by exact, case-sensitive match on brace-wrapped
        /// upper-case GUIDs, first for the property and then for the element. Returns null when
        /// either is missing or when the property entry has no element list.
        /// </summary>
        public static Element GetElementDesc(PropertyElement element)
        {

            string idStr = "{" + element.Property.Guid.ToString().ToUpper() + "}";

            var item = Description.Description.FirstOrDefault(i => i.ID == idStr);

            if (item != null)
            {
                if (item.Elements != null) 
                {                    
                    idStr = "{" + element.Guid.ToString().ToUpper() + "}";                   
                    return item.Elements.FirstOrDefault(e => e.ID == idStr);
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the element has no description or no visibility rule; callers then treat the
        /// element as visible.
        /// </summary>
        public static Expr GetVisibleExpression(PropertyElement element)
        {
            var elemDesc = GetElementDesc(element);

            if (elemDesc != null)
            {
                if (elemDesc.VisibleExpression != null)
                {
                    return elemDesc.VisibleExpression;
                }
            }
                return null;
        }

        /// <summary>
        /// Null when there is no availability rule; callers then rely only on the interface's own
        /// state.
        /// </summary>
        public static Expr GetAvailableExpression(PropertyElement element)
        {
            var elemDesc = GetElementDesc(element);

            if (elemDesc != null)
            {
                if (elemDesc.AvailableExpression != null)
                {
                    return elemDesc.AvailableExpression;
                }
            }
            return null;

        }

        /// <summary>
        /// Builds a resource key from text and returns the translation, or text itself when there
        /// is none. Example: "White Balance-Red" maps to pDlg_White_Balance_Red. Hyphens and spaces
        /// are replaced first, then commas, double slashes and square brackets.
        /// </summary>
        public static String GetLocalized(String text)
        {
            var identifier = text.Replace('-', '_');
            identifier = identifier.Replace(' ', '_');
            identifier = identifier.Replace(",", "_");
            identifier = identifier.Replace("//", "_");
            identifier = identifier.Replace("[", "_");
            identifier = identifier.Replace("]", "_");


            var localized = LocalizationManager.GetString("pDlg_" + identifier);
            if (!string.IsNullOrEmpty(localized))
            {
                return localized;
            }
            return text;
        }

        /// <summary>
        /// Uses the property's category, or "Unknown" when it is empty, but a description entry for
        /// the property replaces it whenever one exists; the result is localized.
        /// </summary>
        public static String GetCategoryName(Property item)
        {
            var category = item.Category;
            if (string.IsNullOrEmpty(category))
            {
                category = "Unknown";
            }

            String idStr = "{" + item.Guid.ToString().ToUpper() + "}";
            var itemDesc = Description.Description.FirstOrDefault(c => c.ID == idStr);

            if (itemDesc != null)
            {
                category = itemDesc.Category;
            }

            return GetLocalized(category); 
        }

        /// <summary>
        /// Chooses a page name by precedence, then localizes it. The starting value is the property
        /// ID's text. A single-element property other than VideoFormat goes to "Miscellaneous", and
        /// a Device property with several elements uses its name. A description entry then
        /// overrides these: the element's page first, else the description's property name when
        /// there are several elements, else the property's own name.
        /// </summary>
        public static String GetPageName(PropertyElement elment)
        {
            Property item = elment.Property;
            String pageName = item.ID.ToString();

            if (item.ID != PropertyID.VideoFormat && item.Elements.Count() == 1)
            {
                pageName = "Miscellaneous";
            }
            else if (item.ID == PropertyID.Device)
            {
                pageName = item.Name;
            }

            String idStr = "{" + item.Guid.ToString().ToUpper() + "}";
            var itemDesc = Description.Description.FirstOrDefault(c => c.ID == idStr);

            if (itemDesc != null)
            {
                idStr = "{" + elment.Guid.ToString().ToUpper() + "}";
                var elementDesc = itemDesc.Elements.FirstOrDefault(e => e.ID == idStr);

                if (elementDesc != null && !string.IsNullOrEmpty(elementDesc.Page))
                {
                    pageName = elementDesc.Page;
                }
                else if (item.Elements.Count() > 1 && !string.IsNullOrEmpty(itemDesc.Name))
                {
                    pageName = itemDesc.Name;
                }
                else if (item.Elements.Count() > 1)
                {
                    pageName = item.Name;
                }

            }

            // A page name of "[Category]" stands for the property's category, and is replaced only
            // when that category is non-empty.
            if (pageName == "[Category]")
            {
                var category = item.Category;
                if(!string.IsNullOrEmpty(category))
                    {
                    pageName = category;
                }
            }

                return GetLocalized(pageName);
        }
    

        /// <summary>
        /// Picks an element's label: the description's element name first, else, for a
        /// single-element property, the description's property name. With no name from the
        /// description, single-element properties use the property name, Auto elements join
        /// property and element names ("Gain" and "Auto" give "Gain Auto"), and all others use the
        /// element name.
        /// </summary>
        public static String GetElementName(PropertyElement element)
        {
            Property item = element.Property;
            string name = String.Empty;

            String idStr = "{" + item.Guid.ToString().ToUpper() + "}";
            var itemDesc = Description.Description.FirstOrDefault(c => c.ID.ToUpper() == idStr);

            if (itemDesc != null)
            {

                idStr = "{" + element.Guid.ToString().ToUpper() + "}";

                var elementDesc = itemDesc.Elements.FirstOrDefault(e => e.ID.ToUpper() == idStr);

                if (elementDesc != null && !string.IsNullOrEmpty(elementDesc.Name))
                {
                    name = string.IsNullOrEmpty(elementDesc.Name) ? name : elementDesc.Name;
                }
                else if (item.Elements.Count() == 1 && !string.IsNullOrEmpty(itemDesc.Name))
                {
                    name = itemDesc.Name;
                }

            }

            if (String.IsNullOrEmpty(name))
            {
                if (element.Property.Elements.Count() == 1)
                {
                    name = item.Name;
                    
                }else if(element.ID == PropertyElementID.Auto)
                {
                    name = element.Property.Name + " " +element.Name;
                }
                else
                {
                    name = element.Name;
                }
            }
            return GetLocalized(name);
        }

        /// <summary>
        /// Button captions use the same description lookup as GetElementName, falling back to the
        /// property name, and then look up the resource keyed pDlg_&lt;name&gt;_Push. When no
        /// translation exists, the caption is "Push", whatever name was found.
        /// </summary>
        public static String GetButtonName(PropertyElement element)
        {
            Property item = element.Property;
            string name = string.Empty;

            String idStr = "{" + item.Guid.ToString().ToUpper() + "}";
            var itemDesc = Description.Description.FirstOrDefault(c => c.ID.ToUpper() == idStr);

            if (itemDesc != null)
            {

                idStr = "{" + element.Guid.ToString().ToUpper() + "}";

                var elementDesc = itemDesc.Elements.FirstOrDefault(e => e.ID.ToUpper() == idStr);

                if (elementDesc != null && !string.IsNullOrEmpty(elementDesc.Name))
                {
                    name = string.IsNullOrEmpty(elementDesc.Name) ? name : elementDesc.Name;
                }
                else if (item.Elements.Count() == 1 && !string.IsNullOrEmpty(itemDesc.Name))
                {
                    name = itemDesc.Name;
                }

            }

            if (string.IsNullOrEmpty(name))
            {
                name = item.Name;
            }

            var identifier = name.Replace('-', '_');
            identifier = identifier.Replace(' ', '_');
            identifier = identifier.Replace(",", "_");
            identifier = identifier.Replace("//", "_");
            identifier = identifier.Replace("[", "_");
            identifier = identifier.Replace("]", "_");

            var localized = LocalizationManager.GetString("pDlg_" + identifier+"_Push");
            if (!string.IsNullOrEmpty(localized))
            {
                return localized;
            }

            return "Push";
        }
       
        /// <summary>
        /// Resets the properties on the device itself; nothing in the view is refreshed here.
        /// </summary>
        public void ResetProperties()
        {
            icImagingControl1.ResetProperties();
        }

    }
}

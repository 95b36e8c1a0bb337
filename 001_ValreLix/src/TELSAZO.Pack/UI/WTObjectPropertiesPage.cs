/*
 * A Rhino properties-page panel that shows and edits shared user data on the selected detail
 * views: label template, title, identifier, type, ignore-scale, projection lock and scale.
 * UpdatePage collects detail views from the selection, either directly or through label instance
 * references. It compares their data and fills each control with the common value or a "(varies)"
 * placeholder, detaching event handlers while it fills and reattaching them afterwards. Edits
 * arrive through the handlers and end in PersistChanges, which writes back, inside one undo
 * record, only fields that were already equal or that the user chose to override. The per-field
 * equality map and the override flags are state that UpdatePage rebuilds and that PersistChanges
 * and several handlers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Display;
using System.Text.RegularExpressions;
using TELSAZO.Licensing;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Scalebar;
using TELSAZO.Pack.Language;
using TELSAZO.Pack.Utilities;
using Rhino.Geometry;

namespace TELSAZO.Pack.UI
{
    /// <summary>
    /// Panel whose data, equality map and override flags are rebuilt by UpdatePage for each new
    /// selection; handlers are attached only at the end of UpdatePage, never in the constructor.
    /// </summary>
    class WTObjectPropertiesPageControl : Panel
    {
        private RhinoDoc doc;
        /// <summary>
        /// Detail views being edited, deduplicated by Id in UpdatePage; data[0] supplies the
        /// displayed value whenever a field is equal across all of them.
        /// </summary>
        private List<DetailViewObject> data;
        /// <summary>
        /// Label definitions from the template cache; used as the dropdown's data store and
        /// restored when the user overrides a "(varies)" label style.
        /// </summary>
        InstanceDefinitionGeometry[] label_templates;
        string[] preset_detail_types;
        /// <summary>
        /// Result of CompareUserData: true for a field means every selected detail holds the same
        /// value, so PersistChanges may write that field back unconditionally. It is filled only
        /// when at least one detail is selected.
        /// </summary>
        Dictionary<DetailViewObjectFields, bool> aggregate_properties_are_equal;

        TextBox tbDetailId;
        Label lblSourceArchiveInstanceDefinitionId;
        DropDown ddSourceArchiveInstanceDefinition;
        Label lblTitle;
        TextBox tbTitle;
        Label lblDetailIdentifier;
        TextBox tbDetailIdentifier;
        CheckBox cbIgnoreScale;
        Label lblType;
        ComboBox cbType;
        CheckBox cbDetailLocked;
        Button btnGenerateLabel;
        Label lblDetailScale;
        TextBox tbDetailScale;

        /// <summary>
        /// Set when the user double-clicks a field that shows "(varies)", allowing PersistChanges
        /// to write that field to every detail even though their values differed.
        /// </summary>
        bool override_title;
        bool override_type;
        bool override_detail_identifier;
        bool override_detail_scale;
        bool override_detail_label;

        /// <summary>
        /// Called at the start of each UpdatePage so an override chosen for one selection does not
        /// carry over to the next.
        /// </summary>
        public void ResetAllOverrideFlags()
        {
            override_title = false;
            override_detail_identifier = false;
            override_type = false;
            override_detail_scale = false;
            override_detail_label = false;
        }

        /// <summary>
        /// Captures the active document and the preset type list, then builds the layout; the
        /// controls start unbound and without handlers until UpdatePage runs.
        /// </summary>
        public WTObjectPropertiesPageControl() : base()
        {
            doc = RhinoDoc.ActiveDoc;
            data = new List<DetailViewObject>();
            preset_detail_types = ValreLixPlugIn.Instance.Settings.GetDetailTypes();
            aggregate_properties_are_equal = new Dictionary<DetailViewObjectFields, bool>();

            // Create Controls
            tbDetailId = new TextBox() { ReadOnly = true };
            lblSourceArchiveInstanceDefinitionId = new Label() { Text = Strings.LabelStyle };
            // Items are keyed by the Id string, so setting SelectedKey to a Guid's ToString() (as
            // UpdatePage does) selects the matching template.
            ddSourceArchiveInstanceDefinition = new DropDown( ) { ItemKeyBinding = Binding.Property((InstanceDefinitionGeometry r) => string.Format("{0}", r.Id)),
                ItemTextBinding = Binding.Property((InstanceDefinitionGeometry r) => r.Name) };
            lblTitle = new Label() { Text = Strings.Title };
            tbTitle = new TextBox() { };
            lblDetailIdentifier = new Label() { Text = Strings.Number };
            tbDetailIdentifier = new TextBox() { Width = 50 };
            cbIgnoreScale = new CheckBox() { Text = Strings.IgnoreScale };
            lblType = new Label() { Text = Strings.DetailType };
            cbType = new ComboBox();
            cbDetailLocked = new CheckBox() { Text = Strings.DetailLocked, ThreeState = false, };
            btnGenerateLabel = new Button() { Text = Strings.AddLabel };
            lblDetailScale = new Label() { Text = $"{Strings.Scale} 1:" };
            tbDetailScale = new TextBox() { };

            // Presets fill the combo box list, but free text can still be typed, and
            // PersistChanges stores cbType.Text either way.
            cbType.DataStore = preset_detail_types;

            DynamicLayout layout = new DynamicLayout() { DefaultSpacing = new Size(5, 5), DefaultPadding = new Padding(0, 0, 0, 2), Padding = new Padding(5, 5, 5, 5) };

            // Appearance stuff
            layout.AddSeparateRow(new EtoLabelSeparator() { Text = Strings.LabelAppearance, Padding = new Padding(0, 5, 0, 0 )});
            layout.BeginVertical();
            layout.AddRow(lblSourceArchiveInstanceDefinitionId);
            layout.AddRow(ddSourceArchiveInstanceDefinition);
            layout.EndBeginVertical();

            // 3DM Data
            layout.AddSeparateRow(new EtoLabelSeparator() { Text = Strings.LabelData, Padding = new Padding(0, 0, 0, 0) });
            layout.BeginVertical();
            layout.AddRow(lblDetailIdentifier, lblTitle);
            layout.AddRow(tbDetailIdentifier, tbTitle);

            layout.EndBeginVertical();
            
            // Type
            layout.BeginVertical();
            layout.AddRow(lblType);
            layout.AddRow(cbType);
            layout.EndBeginVertical();

            // Detail Data
            layout.Add(new EtoLabelSeparator() { Text = Strings.Detail, Padding = new Padding(0, 5, 0, 0) });
            layout.BeginVertical();
            layout.AddRow(cbDetailLocked);
            layout.AddSeparateRow(lblDetailScale, tbDetailScale, cbIgnoreScale);
            layout.EndBeginVertical();
            layout.Add(new EtoLabelSeparator() { Text = Strings.Actions, Padding = new Padding(0, 5, 0, 0) });
            layout.AddSeparateRow(btnGenerateLabel, null);

            // The null row takes the remaining height, keeping the rows above packed at the top of
            // the panel.
            layout.Add(null);        

            Content = layout;
        }

        void SetControlVisibility( bool visible)
        {
            lblSourceArchiveInstanceDefinitionId.Visible = visible;
            ddSourceArchiveInstanceDefinition.Visible = visible;
            lblDetailIdentifier.Visible = visible;
            tbDetailIdentifier.Visible = visible;
            lblType.Visible = visible;
            lblTitle.Visible = visible;
            tbTitle.Visible = visible;
            cbIgnoreScale.Visible = visible;
            cbDetailLocked.Visible = visible;
            lblDetailScale.Visible = visible;
            tbDetailScale.Visible = visible;
            btnGenerateLabel.Visible = visible;
        }

        /// <summary>
        /// Toggling ignore-scale writes immediately; PersistChanges skips the field while the box
        /// is indeterminate.
        /// </summary>
        void CbIgnoreScale_CheckedChanged(object sender, EventArgs e)
        {
            PersistChanges();
        }

        void DdSourceArchiveInstanceDefinition_SelectedValueChanged(object sender, EventArgs e)
        {
            PersistChanges();
        }

        /// <summary>
        /// Acts only while the box is read-only: it clears the placeholder, flags the title as
        /// overridden and restyles the box so the typed title is applied to all details.
        /// </summary>
        void TbTitle_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.ReadOnly)
            {
                override_title = true;
                tb.Text = string.Empty;
                ThemeStyler.ApplyTextBox(tb, true,false);
            }
        }

        /// <summary>
        /// Same pattern as the title: a read-only identifier box is cleared and marked as
        /// overridden so a new value reaches every detail.
        /// </summary>
        void TbxDetailIdentifier_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.ReadOnly)
            {
                override_detail_identifier = true;
                tb.Text = string.Empty;
                ThemeStyler.ApplyTextBox(tb, true, false);
            }
            _ = aggregate_properties_are_equal[DetailViewObjectFields.DetailIdentifier];
        }

        /// <summary>
        /// Does nothing when all types already match. Otherwise, while the placeholder is still
        /// shown, it unlocks the combo box, marks the type as overridden and restores the preset
        /// list.
        /// </summary>
        private void cbType_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[DetailViewObjectFields.DetailType]) { return; }
            if ((cbType.ReadOnly) && (cbType.Text == $"({Strings.Varies.ToLower()})")) {
                override_type = true;
                cbType.Enabled = true;
                cbType.ReadOnly = false;
                cbType.SelectedKey = data[0].GetDetailType();
                cbType.Text = string.Empty;

                cbType.DataStore = preset_detail_types;
            }
        }

        /// <summary>
        /// Requires EULA acceptance. For each detail it inserts a label instance, builds its
        /// definition and redraws the detail's parent view; a detail that already has a label
        /// returns from the handler, so details after it in data are not processed.
        /// </summary>
        void BtnGenerateLabel_Click(object sender, EventArgs e)
        {
            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance)) { return; }
            foreach (DetailViewObject dv in data)
            {
                if (dv.HasLabelInstance()) { return; }
                dv.InsertLabelInstance();
                dv.UpdateLabelInstanceDefinition();
                dv.Viewport.ParentView.Redraw();
            }
        }

       

        /// <summary>
        /// The scale box is enabled only while details are unlocked; an indeterminate (null) state,
        /// e.g. mixed lock values, only updates that enabling and writes nothing.
        /// </summary>
        void CbDetailLocked_CheckedChanged(object sender, EventArgs e)
        {
            bool locked = cbDetailLocked.Checked ?? false;
            tbDetailScale.Enabled = !locked;

            if (cbDetailLocked.Checked == null) { return; }
            foreach (DetailViewObject dv in data)
            {
                dv.DetailGeometry.IsProjectionLocked = locked;
                dv.CommitChanges();
            }
        }

        void CbShow_CheckedChanged(object sender, EventArgs e)
        {
            PersistChanges();
        }

        /// <summary>
        /// Writes control values back to every selected detail. Each field is written only when it
        /// was equal across the selection or overridden; otherwise the "(varies)" text would
        /// overwrite each detail's own value.
        /// </summary>
        public void PersistChanges()
        {
            if (!EULAManagement.EnsureUserHasAcceptedEULA(ValreLixPlugIn.Instance)) { return; }

            // A single undo record wraps all writes, so one undo reverts the change on every
            // selected detail.
            var undo_record_serial = doc.BeginUndoRecord(Strings.UpdatingObjectUserData);
            foreach (DetailViewObject dv in data)
            {

                if (aggregate_properties_are_equal[DetailViewObjectFields.Name] || override_title)
                {
                    dv.Name = tbTitle.Text;
                }
                if (aggregate_properties_are_equal[DetailViewObjectFields.DetailIdentifier] || override_detail_identifier)
                {
                    dv.SetDetailIdentifier(tbDetailIdentifier.Text);
                }
                // The checkbox's own null state replaces an override flag here: indeterminate
                // leaves each detail's value untouched, while a definite value is written to all.
                if (aggregate_properties_are_equal[DetailViewObjectFields.IgnoreScale] || cbIgnoreScale.Checked != null)
                {
                    dv.SetIgnoreScale((bool)cbIgnoreScale.Checked);
                }
                if (aggregate_properties_are_equal[DetailViewObjectFields.DetailType] || override_type)
                {
                    dv.SetDetailType(cbType.Text);
                }
                // Only a real template selection that differs from the detail's current one is
                // written, and the detail is queued for an update via EnqueueUnique.
                if (aggregate_properties_are_equal[DetailViewObjectFields.LabelSourceArchiveInstanceDefinition] || override_detail_label)
                {
                    if (ddSourceArchiveInstanceDefinition.SelectedValue != null)
                    {
                        Guid current_id = dv.GetLabelArchiveInstanceDefinitionId();
                        Guid desired_id = ((InstanceDefinitionGeometry)ddSourceArchiveInstanceDefinition.SelectedValue).Id;
                        if (current_id != desired_id)
                        {
                            dv.SetLabelArchiveInstanceDefinitionId(desired_id);
                            ValreLixPlugIn.Instance.EnqueueUnique(dv, ObjectQueueAction.QueueAction.Update);
                        }
                    }
                }
                if (aggregate_properties_are_equal[DetailViewObjectFields.DetailLocked] || cbDetailLocked.Checked != null)
                {
                    dv.DetailGeometry.IsProjectionLocked = (bool)cbDetailLocked.Checked;
                }
                // Parsed with invariant culture, so "." is always the decimal point; text that
                // does not parse, such as the placeholder, writes nothing. Example: "50" parses to
                // 50, which differs from a current scale of 100, so 50 is set and the detail is
                // queued.
                if (aggregate_properties_are_equal[DetailViewObjectFields.DetailScale] || override_detail_scale)
                {
                    double scale;
                    if (double.TryParse(tbDetailScale.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale))
                    {
                        double current_scale = dv.GetDetailScale();
                        if (scale != current_scale)
                        {


                            dv.SetDetailScale(scale);
                            ValreLixPlugIn.Instance.EnqueueUnique(dv, ObjectQueueAction.QueueAction.Update);
                        }
                    }
                }

                // Every detail is committed, including ones where no field changed.
                dv.CommitChanges();

            }
            doc.EndUndoRecord(undo_record_serial);
        }


        /// <summary>
        /// Rebuilds the page from the current selection, so it must run before any handler that
        /// reads data or the equality map.
        /// </summary>
        public void UpdatePage()
        {
            doc = RhinoDoc.ActiveDoc;
            data.Clear();
            ResetAllOverrideFlags();

            // Lights and grips are excluded from the selection.
            var selected_objects = doc.Objects.GetSelectedObjects(false, false);
            var selected_ids = new HashSet<Guid>();

            foreach (var obj in selected_objects)
            {
                if (obj.ObjectType == ObjectType.Detail)
                {
                    DetailViewObject dvo = (DetailViewObject)obj;
                    // The HashSet keeps a detail from being added twice when both the detail and
                    // its label instance are selected.
                    if (selected_ids.Add(dvo.Id))
                    {
                        data.Add(dvo);
                    }
                }
                else if (obj.ObjectType == ObjectType.InstanceReference)
                {
                    // Check if it's a label instance
                    var idef = ((InstanceObject)obj).InstanceDefinition;
                    // A label instance's definition maps back to its detail; Guid.Empty means the
                    // reference is not a label.
                    var detail_id = idef.GetAssociatedDetailViewObjectId();
                    if (detail_id != Guid.Empty && selected_ids.Add(detail_id))
                    {
                        var dv = doc.Objects.FindId(detail_id) as DetailViewObject;
                        if (dv != null) data.Add(dv);
                    }
                }
            }

            // Detach events before making UI changes
            DetachEvents();

            label_templates = ValreLixPlugIn.Instance.TemplateFileCache.GetLabelInstanceDefinitions(true);
            ddSourceArchiveInstanceDefinition.DataStore = label_templates;

            // Determine common values for all of the selected detail views
            tbTitle.ReadOnly = true;
            tbTitle.Enabled = false;
            tbDetailIdentifier.ReadOnly = true;
            tbDetailIdentifier.Enabled = false;
            cbType.ReadOnly = true;
            cbType.Enabled = false;
            cbIgnoreScale.Enabled = true;
            cbIgnoreScale.Checked = null;
            btnGenerateLabel.Enabled = false;
            tbDetailScale.Enabled = false;

            if (data.Count > 0)
            {
                DetailViewObject dv = data[0];
                // Compares the first detail's user data against the whole selection, giving one
                // equality flag per field.
                aggregate_properties_are_equal = dv.CompareUserData(data.ToArray());

                if (aggregate_properties_are_equal[DetailViewObjectFields.LabelSourceArchiveInstanceDefinition])
                {
                    ddSourceArchiveInstanceDefinition.SelectedKey = dv.GetLabelArchiveInstanceDefinitionId().ToString();
                    ddSourceArchiveInstanceDefinition.ItemTextBinding = Binding.Property((InstanceDefinitionGeometry r) => r.Name);
                } 
                else 
                {
                    // Mixed label styles show the placeholder; double-clicking the dropdown
                    // switches to the full template list.
                    ddSourceArchiveInstanceDefinition.SetDropDownVaries<InstanceDefinitionGeometry>("(varies)");
                }

                if (aggregate_properties_are_equal[DetailViewObjectFields.Name]) 
                {
                    tbTitle.Text = dv.Name;
                    ThemeStyler.ApplyTextBox(tbTitle, true,false);
                } else
                {
                    tbTitle.Text = $"({Strings.Varies.ToLower()})";
                    ThemeStyler.ApplyTextBox(tbTitle, false, true);
                }

                if (aggregate_properties_are_equal[DetailViewObjectFields.DetailIdentifier])
                {
                    tbDetailIdentifier.Text = dv.GetDetailIdentifier();
                    ThemeStyler.ApplyTextBox(tbDetailIdentifier, true, false);
                }
                else
                {
                    tbDetailIdentifier.Text = $"({Strings.Varies.ToLower()})";
                    ThemeStyler.ApplyTextBox(tbDetailIdentifier, false, true);
                }

                if (aggregate_properties_are_equal[DetailViewObjectFields.DetailType])
                {
                    cbType.SelectedKey = dv.GetDetailType();
                    cbType.Text = dv.GetDetailType();

                    cbType.DataStore = preset_detail_types;
                    cbType.Enabled = true;
                    cbType.ReadOnly = false;
                }
                else
                {
                    cbType.SetComboBoxVaries(null);
                }

                // Three-state is allowed only when values differ, so null can show "mixed";
                // PersistChanges treats null as "leave each detail as it is".
                cbIgnoreScale.ThreeState = !aggregate_properties_are_equal[DetailViewObjectFields.IgnoreScale];
                cbIgnoreScale.Checked = aggregate_properties_are_equal[DetailViewObjectFields.IgnoreScale] ? dv.GetIgnoreScale() : null;
                ThemeStyler.ApplyCheckBox(cbIgnoreScale);

                cbDetailLocked.ThreeState = !aggregate_properties_are_equal[DetailViewObjectFields.DetailLocked];
                cbDetailLocked.Checked = aggregate_properties_are_equal[DetailViewObjectFields.DetailLocked] ? dv.DetailGeometry.IsProjectionLocked : null;
                ThemeStyler.ApplyCheckBox(cbDetailLocked);


                // Enabled only when every detail agrees on HasLabelInstance and the first has
                // none, meaning no selected detail has a label.
                btnGenerateLabel.Enabled = aggregate_properties_are_equal[DetailViewObjectFields.HasLabelInstance] && !dv.HasLabelInstance();
                ThemeStyler.ApplyButton(btnGenerateLabel,enabled:true);

                // A mixed (null) lock state counts as unlocked here, so the scale box stays
                // enabled.
                bool is_locked = cbDetailLocked.Checked ?? false;

                bool differ = !aggregate_properties_are_equal[DetailViewObjectFields.DetailScale];
                tbDetailScale.Text = 
                    differ? 
                    $"({Strings.Varies.ToLower()})": 
                    ScalebarHelpers.FormatRatioText(dv.GetDetailScale());
                // A differing scale is read-only until a double-click switches it to editing.
                tbDetailScale.ReadOnly = differ;
                tbDetailScale.Enabled = !is_locked;
                ThemeStyler.ApplyTextBox(tbDetailScale, !differ && !is_locked, differ);
            }

            // Reattaches handlers now that the controls reflect the selection.
            AttachEvents();
        }

        /// <summary>
        /// Must mirror AttachEvents handler for handler; a subscription left attached would be
        /// added again on the next UpdatePage and fire PersistChanges more than once per edit.
        /// </summary>
        void DetachEvents()
        {
            tbTitle.LostFocus -= TbTitle_LostFocus;
            tbTitle.MouseDoubleClick -= TbTitle_MouseDoubleClick;
            tbTitle.KeyUp -= TbTitle_KeyUp;
            ddSourceArchiveInstanceDefinition.SelectedValueChanged -= DdSourceArchiveInstanceDefinition_SelectedValueChanged;
            ddSourceArchiveInstanceDefinition.MouseDoubleClick -= ddSourceArchiveInstanceDefinition_MouseDoubleClick;
            cbIgnoreScale.CheckedChanged -= CbIgnoreScale_CheckedChanged;
            tbDetailIdentifier.LostFocus -= TbDetailIdentifier_LostFocus;
            cbType.MouseDoubleClick -= cbType_MouseDoubleClick;
            cbType.SelectedValueChanged -= CbType_SelectedValueChanged;
            cbType.LostFocus -= CbType_LostFocus;
            tbDetailIdentifier.MouseDoubleClick -= TbxDetailIdentifier_MouseDoubleClick;
            cbDetailLocked.CheckedChanged -= CbDetailLocked_CheckedChanged;
            btnGenerateLabel.Click -= BtnGenerateLabel_Click;
            tbDetailScale.MouseDoubleClick -= TbDetailScale_MouseDoubleClick;

            tbDetailScale.GotFocus -= TbDetailScale_GotFocus;
            tbDetailScale.LostFocus -= TbDetailScale_LostFocus;
            tbDetailScale.KeyUp -= TbDetailScale_KeyUp;
            tbDetailScale.KeyDown -= TbDetailScale_KeyDown;
            tbDetailScale.MouseUp -= TbDetailScale_MouseUp;

           
        }

        void AttachEvents()
        {
            tbTitle.LostFocus += TbTitle_LostFocus;
            tbTitle.MouseDoubleClick += TbTitle_MouseDoubleClick;
            tbTitle.KeyUp += TbTitle_KeyUp;
            ddSourceArchiveInstanceDefinition.SelectedValueChanged += DdSourceArchiveInstanceDefinition_SelectedValueChanged;
            ddSourceArchiveInstanceDefinition.MouseDoubleClick += ddSourceArchiveInstanceDefinition_MouseDoubleClick;
            cbIgnoreScale.CheckedChanged += CbIgnoreScale_CheckedChanged;
            cbType.MouseDoubleClick += cbType_MouseDoubleClick;
            cbType.SelectedValueChanged += CbType_SelectedValueChanged;
            cbType.LostFocus += CbType_LostFocus;
            tbDetailIdentifier.MouseDoubleClick += TbxDetailIdentifier_MouseDoubleClick;
            tbDetailIdentifier.LostFocus += TbDetailIdentifier_LostFocus;
            cbDetailLocked.CheckedChanged += CbDetailLocked_CheckedChanged;
            tbDetailScale.MouseDoubleClick += TbDetailScale_MouseDoubleClick;
            btnGenerateLabel.Click += BtnGenerateLabel_Click;

            tbDetailScale.GotFocus += TbDetailScale_GotFocus;
            tbDetailScale.LostFocus += TbDetailScale_LostFocus;
            tbDetailScale.KeyUp += TbDetailScale_KeyUp;
            tbDetailScale.KeyDown += TbDetailScale_KeyDown;
            tbDetailScale.MouseUp += TbDetailScale_MouseUp;
        }

        /// <summary>
        /// Builds the text as it would read with the character appended at the end and blocks the
        /// key unless it is digits with at most one dot. Example: "12" + "." gives "12.", which is
        /// allowed; "12." + "." is blocked; a leading "." is blocked because a digit must come
        /// first.
        /// </summary>
        void TbDetailScale_KeyDown(object sender, KeyEventArgs e)
        {
            // accept only numbers for scale
            if (e.IsChar)
            {
                string result = tbDetailScale.Text + e.KeyChar;
                e.Handled = !Regex.IsMatch(result, @"^[0-9]+[.]?[0-9]*$");
            }

        }

        /// <summary>
        /// Does nothing when all label styles match. Otherwise it toggles between the "(varies)"
        /// placeholder and the full template list, setting or clearing override_detail_label to
        /// match.
        /// </summary>
        private void ddSourceArchiveInstanceDefinition_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (aggregate_properties_are_equal[DetailViewObjectFields.LabelSourceArchiveInstanceDefinition]) { return; }
            
            // Show selection menu
            if ($"({((InstanceDefinitionGeometry)ddSourceArchiveInstanceDefinition.SelectedValue).Name})" == $"({Strings.Varies.ToLower()})")
            {
                // Switches to the real templates, preselecting the first detail's style, so the
                // user's pick is written to all details.
                override_detail_label = true;

                ddSourceArchiveInstanceDefinition.DataStore = label_templates;
                ddSourceArchiveInstanceDefinition.SelectedKey = data[0].GetLabelArchiveInstanceDefinitionId().ToString();
                ddSourceArchiveInstanceDefinition.ItemTextBinding = Binding.Property((InstanceDefinitionGeometry r) => r.Name);

                return;
            }
            else
            {
                // Going back to the placeholder clears the override, so PersistChanges leaves each
                // detail's label style alone.
                override_detail_label = false;

                ddSourceArchiveInstanceDefinition.DataStore = new List<InstanceDefinitionGeometry>() {
                    new InstanceDefinitionGeometry() { Name = $"{Strings.Varies.ToLower()}" }
                };
                ddSourceArchiveInstanceDefinition.ItemTextBinding = Binding.Property((InstanceDefinitionGeometry r) => $"({r.Name})");


                ddSourceArchiveInstanceDefinition.SelectedKey = data[0].GetLabelArchiveInstanceDefinitionId().ToString();
                ddSourceArchiveInstanceDefinition.SetDropDownVaries<InstanceDefinitionGeometry>($"({Strings.Varies.ToLower()})");
            }
        }

        /// <summary>
        /// Selecting all text on click or focus lets a typed scale replace the old value instead of
        /// being appended to it.
        /// </summary>
        private void TbDetailScale_MouseUp(object sender, MouseEventArgs e)
        {
            tbDetailScale.SelectAll();
        }

        private void TbDetailScale_GotFocus(object sender, EventArgs e)
        {
            tbDetailScale.SelectAll();
        }

        /// <summary>
        /// Enter writes only when the text differs from the first detail's formatted scale, which
        /// avoids an empty undo record for an unchanged value.
        /// </summary>
        void TbDetailScale_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Enter)
            {
                if (data.Count > 0)
                {
                    if (tbDetailScale.Text == ScalebarHelpers.FormatRatioText(data[0].GetDetailScale()))
                    {
                        return;
                    }

                    PersistChanges();
                }
            }
            

        }

        /// <summary>
        /// Leaving the box applies the same unchanged-value check as Enter before persisting.
        /// </summary>
        void TbDetailScale_LostFocus(object sender, EventArgs e)
        {            
            if (data.Count > 0)
            {
                if (tbDetailScale.Text == ScalebarHelpers.FormatRatioText(data[0].GetDetailScale()))
                {
                    return;
                }
                    
                PersistChanges();
            }
        }

        /// <summary>
        /// Enter writes the title only when it differs from the first detail's name.
        /// </summary>
        void TbTitle_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Enter)
            {
                if (data.Count > 0)
                {
                    if (tbTitle.Text == data[0].Name)
                    {
                        return;
                    }

                    PersistChanges();
                }
            }
        }

        /// <summary>
        /// Titles are uppercased before comparing and saving. Example: "plan" becomes "PLAN"; if
        /// the first detail is already named "PLAN", nothing is written.
        /// </summary>
        void TbTitle_LostFocus(object sender, EventArgs e)
        {               
            tbTitle.Text = tbTitle.Text == null ? string.Empty : tbTitle.Text.ToUpper();

            if (data.Count > 0)
            {
                if (tbTitle.Text == data[0].Name)
                {
                    return;
                }

                PersistChanges();
            }
        }

        /// <summary>
        /// Identifiers are uppercased the same way and written only when they differ from the first
        /// detail's identifier.
        /// </summary>
        void TbDetailIdentifier_LostFocus(object sender, EventArgs e)
        {
           

            tbDetailIdentifier.Text = tbDetailIdentifier.Text == null ? string.Empty : tbDetailIdentifier.Text.ToUpper();

            if (data.Count > 0)
            {
                if (tbDetailIdentifier.Text == data[0].GetDetailIdentifier())
                {
                    return;
                }

                PersistChanges();
            }
        }

        /// <summary>
        /// Typed types are uppercased and written only when they differ from the first detail's
        /// type.
        /// </summary>
        void CbType_LostFocus(object sender, EventArgs e)
        {

            cbType.Text = cbType.Text == null ? string.Empty : cbType.Text.ToUpper();

            if (data.Count > 0)
            {
                if (cbType.Text == data[0].GetDetailType())
                {
                    return;
                }

                PersistChanges();
            }
        }

        /// <summary>
        /// A pick from the list is copied into Text because PersistChanges reads cbType.Text; a
        /// null selection, e.g. while typing, is ignored.
        /// </summary>
        void CbType_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cbType.SelectedValue == null) { return; }
            cbType.Text = (string)cbType.SelectedValue;
            PersistChanges();
        }

        /// <summary>
        /// Double-clicking a read-only (differing) scale marks it as overridden and makes it
        /// editable, seeding it with the first detail's scale as a starting value.
        /// </summary>
        void TbDetailScale_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.ReadOnly)
            {
                override_detail_scale = true;
                tb.ReadOnly = false;
                if (data.Count > 0)
                {
                    tb.Text = ScalebarHelpers.FormatRatioText(data[0].GetDetailScale());
                }
                else
                {
                    tb.Text = string.Empty;
                }
            }    
        }
    }
}

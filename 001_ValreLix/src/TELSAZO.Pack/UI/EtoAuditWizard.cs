/*
 * Shows the result of a standards audit of a Rhino document: a summary, one warning row for each
 * flagged violation kind, a grid of individual violation records and the action buttons. The
 * constructor defines the grid columns, stores the result and the document, wires the buttons and
 * then calls UpdateUIState, which rebuilds the whole layout from the current result. Auto Fix runs
 * a Rhino command, audits the document again and rebuilds the layout, so the dialog tracks the
 * document's new state. Disable Audit sets the plug-in's IgnoreAudit flag before closing, while
 * Ignore only closes.
 */
using TELSAZO.Pack.Licensing;
using TELSAZO.Pack.Resources;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using System;
using TELSAZO.Pack.Extensions;
using Extensions = TELSAZO.Pack.Extensions;
namespace TELSAZO.Pack.UI
{
    public class EtoAuditWizard : Dialog<DialogResult>
    {
        internal Extensions.StandardsComplianceResult _standards_compliance_result;
        internal RhinoDoc _doc;

        //mandatory controls
        Label lblWizardAction = new Label();
        /// <summary>
        /// These controls are created once and re-added to each new layout that UpdateUIState
        /// builds, so their state carries across rebuilds.
        /// </summary>
        ProgressBar pbProgress = new ProgressBar() { Visible = true };
        TextArea taStandardsComplianceSummary = new TextArea() { Enabled = false };
        Button btnIgnore = new Button() { Text = "Ignore", Width = 140 };
        Button btnDisableAudit = new Button() { Text = "Disable Audit", Width = 140, Enabled = true };
        /// <summary>
        /// Fix starts disabled, and nothing in this class enables it.
        /// </summary>
        Button btnFix = new Button() { Text = "Fix", Width = 140, Enabled = false };
        /// <summary>
        /// This button appears only on the transparency warning row, so it is shown only when the
        /// result reports that violation.
        /// </summary>
        Button btnFixLayerPlotTransparency = new Button() { Text = "Auto Fix", Width = 50, Enabled = true };

        //optional warning controls
        GridView gvViolations = new GridView()
        {
            Size = new Size(-1, 200),
            AllowMultipleSelection = false,
            Enabled = true,
            AllowDrop = false,
            GridLines = Eto.Forms.GridLines.Horizontal,
            ToolTip = "Complaince Report",
            AllowColumnReordering= false,
            AllowEmptySelection = true
        };
        /// <summary>
        /// Each call creates a fresh DynamicLayout and replaces Content, so repeated calls do not
        /// pile up rows. The grid gets the whole result as its DataContext and the Violations list
        /// as its rows. The order of rows is fixed: summary, action label, any warnings, grid,
        /// buttons.
        /// </summary>
        private void UpdateUIState()
        {
            gvViolations.DataContext = _standards_compliance_result;
            gvViolations.DataStore = _standards_compliance_result.Violations;

            taStandardsComplianceSummary.Text = _standards_compliance_result.Summary + " (Fix issues to make this message go away!)";
            var result_grid = new DynamicLayout();
            result_grid.DefaultSpacing = new Size(10, 10);
            result_grid.Padding = new Padding(20);
            result_grid.AddSeparateRow(taStandardsComplianceSummary);
            result_grid.AddSeparateRow(lblWizardAction);

            // Each flag adds at most one row. With both the bad object and the transparency flags
            // set, two coloured rows appear, in this order.
            if (_standards_compliance_result.HasBadObjectViolation)
                result_grid.AddSeparateRow(new Label() { Text = "Bad Object Violation (Fix manually using [SelBad] command. ", BackgroundColor = Eto.Drawing.Colors.Tomato });
            if (_standards_compliance_result.HasLayerPlotTransparencyViolation)
                result_grid.AddSeparateRow(new Label() { Text = "Transparency Warning", BackgroundColor = Eto.Drawing.Colors.DarkOrange }, btnFixLayerPlotTransparency);
            if (_standards_compliance_result.HasGeometryNotFlatViolation)
                result_grid.AddSeparateRow(new Label() { Text = "3d Objects Warning", BackgroundColor = Eto.Drawing.Colors.DarkOrange });

            result_grid.AddSeparateRow(gvViolations);
            
            result_grid.BeginCentered();
            // The trailing null adds an empty cell after the three buttons in the same row.
            result_grid.AddSeparateRow(btnIgnore, btnDisableAudit, btnFix, null);
            result_grid.EndCentered();
            
            result_grid.AddSpace();
            result_grid.AddSpace();
            Content = result_grid;



        }
        public EtoAuditWizard(RhinoDoc doc, Extensions.StandardsComplianceResult standards_compliance_result)
        {
            // Columns are added before the result is assigned, and enum values are shown through
            // ToString. All three cells are read-only.
            gvViolations.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property((Extensions.StandardsComplianceRecord r) => r.ComplianceMessageType.ToString()) },
                HeaderText = "Type",
                AutoSize = true,
                Editable = false,
                
            });
            gvViolations.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property((Extensions.StandardsComplianceRecord r) => r.ComplianceViolationCode.ToString()) },
                HeaderText = "Code",
                AutoSize = true,
                Editable = false
            });
            gvViolations.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property((Extensions.StandardsComplianceRecord r) => r.Message) },
                HeaderText = "Message",
                AutoSize = true,
                Editable = false,
            });
            
            // This must be set before UpdateUIState runs, because that method reads the result's
            // members directly.
            _standards_compliance_result = standards_compliance_result;
            _doc = doc;
            Width = 500;
            Title = "ValreLix Tools Plugin Audit Functions";
            Icon = ResourceManager.appicon_eto;
            btnIgnore.Click += BtnIgnore_Click;
            
            btnFix.Click += BtnFix_Click;
            btnDisableAudit.Click += BtnDisableAudit_Click;
            btnFixLayerPlotTransparency.Click += BtnFixLayerPlotTransparency_Click;
            

            UpdateUIState();

        }

        private void BtnFixLayerPlotTransparency_Click(object sender, EventArgs e)
        {
            // The command runs without echo. The document is then audited again, and the new
            // result replaces the old one before the layout is rebuilt.
            RhinoApp.RunScript("WTFixLayerPlotTransparency", false);
            _standards_compliance_result = _doc.StandardsAudit();
            UpdateUIState();
        }

        private void BtnDisableAudit_Click(object sender, EventArgs e)
        {
            // The flag is set on the plug-in singleton, so it outlives this dialog.
            ValreLixPlugIn.Instance.IgnoreAudit = true;
            Close();
        }
        private void BtnIgnore_Click(object sender, EventArgs e)
        {
            Close();   
        }

        private void BtnFix_Click(object sender, EventArgs e)
        {
        }
    }
}

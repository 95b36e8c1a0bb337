/*
 * Builds a Rhino dialog that edits two kinds of template data: settings stored on the document
 * through the plugin's DocumentSettings dictionary, and metadata stored on individual instance
 * definitions. The constructor lays out six tabs, fills the pick lists through UpdateDataStores,
 * loads the current settings into the controls, and wires handlers with AttachEvents. Picking a
 * block in the filtered list copies its stored values into the edit controls, and UpdateUI shows
 * only the groups that suit the chosen category. The Apply button writes all controls back inside
 * one undo record, then reloads the lists and runs a template audit. The _isClosing flag, set in
 * OnClosing, stops later refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using TELSAZO.Common.RhinoTables;
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using Eto.Forms;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace TELSAZO.Pack.Views;

/// <summary>
/// Closing the dialog does not save anything; edits reach the document and the selected block only
/// through the Apply button handler.
/// </summary>
public class EtoTemplateManager : Dialog
{
  #region Members
  //options
  internal RhinoDoc? _doc;
  /// <summary>
  /// Set once in OnClosing; UpdateDataStores and UpdateUI check it and return early so no control
  /// is refreshed during shutdown.
  /// </summary>
  bool _isClosing;
  /// <summary>
  /// Keeps the advanced flag passed to the constructor; the constructor itself reads the parameter
  /// directly to show or hide the Block Settings tab.
  /// </summary>
  bool _advanced;

  //build
  readonly EnumDropDown<TemplateObjectCategory> eddTemplateObjectCategoryFilter = new()
  {
    SortAlphabetically = true,
    SelectedValue = TemplateObjectCategory.Unassigned,
  };

  /// <summary>
  /// The key is the definition Id as text, formatted the same way as the Guid.ToString() keys the
  /// constructor and selection handler assign to other drop-downs, so key lookups match by Id.
  /// </summary>
  readonly ListBox lbInstanceDefinitions = new()
  {
    ItemKeyBinding = Binding.Property((InstanceDefinition r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((InstanceDefinition r) => r.Name),
    SelectedIndex = 0,
    Height = 200,
  };

  /// <summary>
  /// Bounds come from shared defaults so the stepper range matches the limits the rest of the
  /// plugin assumes; DecimalPlaces 0 keeps the value whole before Apply casts it to int.
  /// </summary>
  readonly NumericStepper nudRevisionRowCount = new()
  {
    Increment = 1,
    DecimalPlaces = 0,
    MinValue = TELSAZO.Pack.Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MIN,
    MaxValue = TELSAZO.Pack.Data.SettingDefaults.TEMPLATE_NUMBER_OF_REVISION_ROWS_TO_TRANSPOSE_MAX,
    ToolTip = Language.Strings.RevisionRowCountTip,
  };

  /// <summary>
  /// The three-character limit is enforced again on save, where the text is stripped to letters and
  /// digits and cut to MaxLength.
  /// </summary>
  readonly TextBox tbxDefaultRevisionCode = new()
  {
    ToolTip = Language.Strings.DefaultRevisionCodeTip,
    MaxLength = 3,
  };
  readonly Label lblDefaultRevisionCode = new()
  {
    Text = Language.Strings.DefaultRevisionCode,
  };

  /// <summary>
  /// Editable category of the selected block, separate from the filter above; changing it calls
  /// UpdateUI so the visible groups follow the new category before Apply stores it.
  /// </summary>
  readonly EnumDropDown<TemplateObjectCategory> eddTemplateObjectCategory = new()
  {
    SortAlphabetically = true,
    SelectedValue = TemplateObjectCategory.Unassigned,
  };

  readonly Label lblDefaultTitleBlock = new()
  {
    Text = Language.Strings.DefaultTitleBlockinstanceDefinition,
  };
  /// <summary>
  /// Filled in UpdateDataStores with title-block definitions only; the selection is written back as
  /// a definition Id, or Guid.Empty when nothing is chosen.
  /// </summary>
  readonly DropDown cbxDefaultTitleBlock = new()
  {
    ItemKeyBinding = Binding.Property((InstanceDefinition r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((InstanceDefinition r) => r.Name),
  };

  readonly Label lblTOCAnnotationStyle = new()
  {
    Text = Language.Strings.TOCAnnotationStyle,
  };
  /// <summary>
  /// Lists the document's dimension styles; Apply stores the chosen style Id as the report
  /// annotation style.
  /// </summary>
  readonly DropDown cbxTOCAnnotationStyle = new()
  {
    ItemKeyBinding = Binding.Property((DimensionStyle r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((DimensionStyle r) => r.Name),
  };

  readonly Label lblDefaultStamp = new()
  {
    Text = Language.Strings.DefaultStamp,
  };
  /// <summary>
  /// Its data store is a list of InstanceDefinitionGeometry with an extra named entry at index 0,
  /// so Apply casts the selection to that base type rather than to InstanceDefinition.
  /// </summary>
  readonly DropDown cbxDefaultStamp = new()
  {
    ItemKeyBinding = Binding.Property((InstanceDefinition r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((InstanceDefinition r) => r.Name),
  };

  readonly Label lblDefaultLabel = new()
  {
    Text = Language.Strings.DefaultLabelInstanceDefinition,
  };
  readonly DropDown cbxDefaultLabel = new()
  {
    ItemKeyBinding = Binding.Property((InstanceDefinition r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((InstanceDefinition r) => r.Name),
  };

  readonly Label lblTitleblockLayer = new()
  {
    Text = Language.Strings.TitleBlockLayer,
  };
  /// <summary>
  /// All eight layer drop-downs share this pattern: keyed by layer Id, shown by full path so nested
  /// layers with equal names can be told apart.
  /// </summary>
  readonly DropDown cbxTitleblockLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblKeyplanOutlineLayer = new()
  {
    Text = Language.Strings.KeyplanOutlineLayerName,
  };
  readonly DropDown cbxKeyplanOutlineLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblKeyplanMatchlineLayer = new()
  {
    Text = Language.Strings.KeyplanMatchlineLayerName,
  };
  readonly DropDown cbxKeyplanMatchlineLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblKeyplanLabelLayer = new()
  {
    Text = Language.Strings.KeyplanLabelLayerName,
  };
  readonly DropDown cbxKeyplanLabelLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblDetailLayer = new()
  {
    Text = Language.Strings.DetailLayerName,
  };
  readonly DropDown cbxDetailLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblTOCTextLayer = new()
  {
    Text = Language.Strings.TOCTextLayerName,
  };
  readonly DropDown cbxTOCTextLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblTOCBorderLayer = new()
  {
    Text = Language.Strings.TOCBorderLayerName,
  };
  readonly DropDown cbxTOCBorderLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblTOCUnderlineLayer = new()
  {
    Text = Language.Strings.TOCUnderlineLayerName,
  };
  readonly DropDown cbxTOCUnderlineLayer = new()
  {
    ItemKeyBinding = Binding.Property((Layer r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((Layer r) => r.FullPath),
  };

  readonly Label lblTemplateObjectName = new()
  {
    Text = Language.Strings.Name,
  };
  readonly TextBox tbxTemplateObjectName = new()
  {
    Width = 350
  };

  readonly Label lblTemplateObjectDescription = new()
  {
    Text = Language.Strings.Description,
  };
  readonly TextArea taTemplateObjectDescription = new()
  {
    Width = 350
  };

  readonly Label lblTemplateObjectType = new()
  {
    Text = Language.Strings.ObjectType,
  };

  readonly Label lblWidth = new()
  {
    Text = Language.Strings.Width,
  };
  /// <summary>
  /// Width and height are paper-size values in paper units, limited to 1 to 10000 and shown to two
  /// decimals.
  /// </summary>
  readonly NumericStepper nudWidth = new()
  {
    Increment = 0.1,
    DecimalPlaces = 2,
    MinValue = 1,
    MaxValue = 10000,
    ToolTip = Language.Strings.LayoutWidthInPaperUnits,
  };

  readonly Label lblHeight = new()
  {
    Text = Language.Strings.Height,
  };
  readonly NumericStepper nudHeight = new()
  {
    Increment = 0.01,
    DecimalPlaces = 2,
    MinValue = 1,
    MaxValue = 10000,
    ToolTip = Language.Strings.LayoutHeightInPaperUnits,
  };

  readonly Label lblPaperSizeCode = new()
  {
    Text = Language.Strings.PaperSizeCode,
  };
  readonly TextBox tbxPaperSizeCode = new();

  readonly Label lblInitialLayoutName = new()
  {
    Text = Language.Strings.InitialLayoutName,
  };
  /// <summary>
  /// MaxLength of 10 is also the cut-off used by the text-changed handler that filters and
  /// uppercases this field.
  /// </summary>
  readonly TextBox tbxInitialLayoutName = new()
  {
    ToolTip = Language.Strings.InitialLayoutNameTip,
    MaxLength = 10,
  };

  /// <summary>
  /// Shown after a fixed "1:" label, so the value is the denominator of the scale ratio.
  /// </summary>
  readonly NumericStepper nsScale = new()
  {
    ToolTip = Language.Strings.ScaleRestrictionMessage,
  };

  /// <summary>
  /// Apply casts this value to uint, so any fractional part is dropped.
  /// </summary>
  readonly NumericStepper nsScalebarIndex = new()
  {
    ToolTip = Language.Strings.ScalebarPlaceholderIndexPrompt,
  };

  readonly EnumDropDown<ScalebarTargetUnits> eddScalebarTargetUnits = new()
  {
    SortAlphabetically = true,
    SelectedValue = ScalebarTargetUnits.Meters,
  };

  /// <summary>
  /// The number of stops is limited to 2 to 10 with no decimals, which keeps Apply's int cast
  /// exact.
  /// </summary>
  readonly NumericStepper nsScalebarTargetStops = new()
  {
    ToolTip = Language.Strings.ScalebarTargetStopsPrompt,
    MaximumDecimalPlaces = 0,
    MinValue = 2,
    MaxValue = 10,
  };

  readonly NumericStepper nsScalebarTargetPaperWidth = new()
  {
    ToolTip = Language.Strings.ScalebartargetPaperWidthPrompt,
    MaximumDecimalPlaces = 5,
    MinValue = 0.01,
    MaxValue = 10000,
  };

  readonly EnumDropDown<ScalebarStyle> eddScalebarStyle = new()
  {
    ToolTip = Language.Strings.ScalebarStyleTip,
    SortAlphabetically = true,
    SelectedValue = ScalebarStyle.StaggeredBlock,
  };

  readonly NumericStepper nsScalebarTextHeight = new()
  {
    ToolTip = Language.Strings.ScalebarTextHeightTip,
    MaximumDecimalPlaces = 5,
    MinValue = 0.01,
    MaxValue = 100,
  };

  readonly NumericStepper nsScalebarBarHeight = new()
  {
    ToolTip = Language.Strings.ScalebarBarHeightTip,
    MaximumDecimalPlaces = 5,
    MinValue = 0.01,
    MaxValue = 100,
  };

  readonly NumericStepper nsTOCMinTableWidth = new()
  {
    ToolTip = "Minimum table width in paper units.",
    MaximumDecimalPlaces = 3,
    MinValue = 1,
    MaxValue = 10000,
  };

  readonly CheckBox cbxTOCIncludeHeaderRow = new()
  {
    Text = "Include Header Row",
  };

  readonly EnumDropDown<TableRowUnderline> eddTOCUnderlineStyle = new()
  {
    SortAlphabetically = true,
    SelectedValue = TableRowUnderline.Dashed,
  };

  readonly NumericStepper nsTOCBaseFontSize = new()
  {
    ToolTip = "Base font size in paper units.",
    MaximumDecimalPlaces = 4,
    MinValue = 0.1,
    MaxValue = 100,
  };

  readonly CheckBox cbxTOCDrawBorder = new()
  {
    Text = "Draw Border",
  };

  readonly Label lblDefaultTitleblockLabelInstanceDefinition = new()
  {
    Text = Language.Strings.DefaultLabel,
  };
  /// <summary>
  /// Offers only Label-category definitions; the chosen Id is written into the selected title
  /// block's user dictionary, not into the document settings.
  /// </summary>
  readonly DropDown ddDefaultTitleblockLabelInstanceDefinition = new()
  {
    ItemKeyBinding = Binding.Property((InstanceDefinition r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((InstanceDefinition r) => r.Name),
  };

  readonly Label lblNorthArrowInstanceDefinition = new()
  {
    Text = Language.Strings.NorthArrow,
  };
  /// <summary>
  /// Lists NorthArrow-category definitions; like the label drop-down above, its Id goes onto the
  /// selected title block.
  /// </summary>
  readonly DropDown ddNorthArrowInstanceDefinition = new()
  {
    ItemKeyBinding = Binding.Property((InstanceDefinition r) => string.Format("{0}", r.Id)),
    ItemTextBinding = Binding.Property((InstanceDefinition r) => r.Name),
  };

  /// <summary>
  /// Edits the document notes: loaded from doc.Notes in the constructor and written back to
  /// _doc.Notes on Apply.
  /// </summary>
  readonly TextArea taDescription = new()
  {
    Width = 800,
    Height = 300,
  };

  // Custom Fields tab controls
  readonly CheckBox cbxLayoutCustom1Show = new()
  {
    Text = Language.Strings.Show,
    ToolTip = Language.Strings.LayoutCustom1ShowTip,
  };
  /// <summary>
  /// Each custom field pairs a visibility check box with a label text box; Apply trims the label
  /// and stores both in the document settings.
  /// </summary>
  readonly TextBox tbxLayoutCustom1Label = new()
  {
    PlaceholderText = Language.Strings.Custom + " 1",
    MaxLength = 50,
    Width = 200,
  };
  readonly CheckBox cbxLayoutCustom2Show = new()
  {
    Text = Language.Strings.Show,
    ToolTip = Language.Strings.LayoutCustom1ShowTip,
  };
  readonly TextBox tbxLayoutCustom2Label = new()
  {
    PlaceholderText = Language.Strings.Custom + " 2",
    MaxLength = 50,
    Width = 200,
  };
  readonly CheckBox cbxLayoutCustom3Show = new()
  {
    Text = Language.Strings.Show,
    ToolTip = Language.Strings.LayoutCustom1ShowTip,
  };
  readonly TextBox tbxLayoutCustom3Label = new()
  {
    PlaceholderText = Language.Strings.Custom + " 3",
    MaxLength = 50,
    Width = 200,
  };

  readonly CheckBox cbxProjectCustom1Show = new()
  {
    Text = Language.Strings.Show,
    ToolTip = Language.Strings.LayoutCustom1ShowTip,
  };
  readonly TextBox tbxProjectCustom1Label = new()
  {
    PlaceholderText = Language.Strings.Custom + " 1",
    MaxLength = 50,
    Width = 200,
  };
  readonly CheckBox cbxProjectCustom2Show = new()
  {
    Text = Language.Strings.Show,
    ToolTip = Language.Strings.LayoutCustom1ShowTip,
  };
  readonly TextBox tbxProjectCustom2Label = new()
  {
    PlaceholderText = Language.Strings.Custom + " 2",
    MaxLength = 50,
    Width = 200,
  };
  readonly CheckBox cbxProjectCustom3Show = new()
  {
    Text = Language.Strings.Show,
    ToolTip = Language.Strings.LayoutCustom1ShowTip,
  };
  readonly TextBox tbxProjectCustom3Label = new()
  {
    PlaceholderText = Language.Strings.Custom + " 3",
    MaxLength = 50,
    Width = 200,
  };

  /// <summary>
  /// The single commit point of the dialog; its handler writes every tab, the selected block and
  /// the document notes.
  /// </summary>
  readonly Button btnUpdateApplyUserData = new()
  {
    Text = Language.Strings.Apply
  };
  /// <summary>
  /// These group handles are assigned in the constructor by BeginGroup and later toggled in
  /// UpdateUI, which depends on them being set before OnLoad runs.
  /// </summary>
  readonly DynamicGroup grpIdentity;
  readonly DynamicGroup grpPaperSize;
  readonly DynamicGroup grpTitleblockDefaults;
  readonly DynamicGroup grpScale;
  readonly DynamicGroup grpScalebarPlaceholder;
  readonly DynamicGroup grpTOCPlaceholder;

  /// <summary>
  /// Rows are KVP items whose Key is the code and Value the name, both editable in place; the data
  /// store set in the constructor must be an ObservableCollection because the add and delete
  /// handlers cast to it.
  /// </summary>
  readonly GridView<KVP> grdDocumentationPhases = new()
  {
    Columns =
    {
      new GridColumn
      {
        // Narrow code column; the name column beside it auto-sizes to take the remaining width.
        HeaderText = Language.Strings.Code,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Property<KVP, string>(r => r.Key)
        },
        Editable = true,
        Width = 50
      },
      new GridColumn
      {
        HeaderText = Language.Strings.Name,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Property<KVP, string>(r => r.Value)
        },
        Editable = true,
        AutoSize = true,
        Width = 150
      },
    },
    ToolTip = Language.Strings.DocumentationPhasesTip,
    Height = 200,
  };

  readonly Button btnAddDocumentationPhases = new()
  {
    Text = Language.Strings.Add
  };

  readonly GridView<KVP> grdDrawingCategories = new()
  {
    Columns =
    {
      new GridColumn
      {
        HeaderText = Language.Strings.Code,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Property<KVP, string>(r => r.Key)
        },
        Editable = true,
        Width = 50
      },
      new GridColumn
      {
        HeaderText = Language.Strings.Name,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Property<KVP, string>(r => r.Value)
        },
        Editable = true,
        AutoSize = true,
        Width = 150
      },
    },
    ToolTip = Language.Strings.DrawingCategoriesTip,
    Height = 200,
  };

  readonly Button btnAddDrawingCategory = new()
  {
    Text = Language.Strings.Add
  };

  /// <summary>
  /// One editable column bound to the wrapper's Key, so each row is a single free-text entry.
  /// </summary>
  readonly GridView<StringWrapper> grdDrawingRegisterComment = new()
  {
    Columns =
    {
      new GridColumn
      {
        HeaderText = Language.Strings.DrawingRegisterComment,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Property<StringWrapper, string>(r => r.Key)
        },
        Editable = true,
        Width = 200
      },
    },
    ShowHeader = true,
    AllowColumnReordering = false,
    AllowMultipleSelection = false,
    ToolTip = Language.Strings.DrawingRegisterCommentTip,
    Height = 200,
  };

  readonly GridView<StringWrapper> grdDetailType = new()
  {
    Columns =
    {
      new GridColumn
      {
        HeaderText = Language.Strings.DetailType,
        DataCell = new TextBoxCell
        {
          Binding = Binding.Property<StringWrapper, string>(r => r.Key)
        },
        Editable = true,
        Width = 200,
      },
    },
    ShowHeader = true,
    AllowColumnReordering = false,
    AllowMultipleSelection = false,
    ToolTip = Language.Strings.DetailTypeTip,
    Height = 200,
  };

  readonly Button btnDrawingRegisterComment = new()
  {
    Text = Language.Strings.Add
  };
  readonly Button btnDetailType = new()
  {
    Text = Language.Strings.Add
  };

  /// <summary>
  /// Holds the six tab pages added in the constructor; the last page is only visible in advanced
  /// mode.
  /// </summary>
  readonly TabControl tabs = new()
  {
    TabPosition = DockPosition.Top,
  };

  /// <summary>
  /// Order matters here: the controls are built, then the data stores are filled, then stored keys
  /// are selected, and only then are handlers attached, so loading values does not fire the change
  /// handlers.
  /// </summary>
  public EtoTemplateManager(RhinoDoc doc, bool advanced)
  {
    // initialize
    _doc = doc;
    _advanced = advanced;
    // The window icon and fixed client size are set before content so the dialog opens at 950 by
    // 600.
    Icon = Resources.ResourceManager.appicon_eto;
    ClientSize = new Eto.Drawing.Size(950, 600);
    // The title combines the informal application name from settings with the localized dialog
    // name.
    Title = TELSAZO.Pack.Properties.Settings.Default.InformalApplicationName + " " + Language.Strings.TemplateManager;

    // build
    var rootLayout = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var blockSettingsLayout = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var filterAndList = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
      Width = 440,
    };

    var identityAndMetadata = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var metadataLayout = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var layerSettings = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var controlledVocabularies = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var customFields = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    var staticDefaults = new DynamicLayout
    {
      DefaultSpacing = new Eto.Drawing.Size(5, 5),
      Padding = new Eto.Drawing.Padding(10),
    };

    // Places the filter and list column to the left of the identity and metadata column inside the
    // Block Settings tab.
    blockSettingsLayout.AddRow(filterAndList, identityAndMetadata);

    var tabMetadata = new Panel
    {
      Content = metadataLayout,
    };

    var tabGeneral = new Panel
    {
      Content = staticDefaults,
    };

    var tabLayers = new Panel
    {
      Content = layerSettings,
    };

    var tabControlledVocabularies = new Panel
    {
      Content = controlledVocabularies,
    };

    var tabCustomFields = new Panel
    {
      Content = customFields,
    };

    var tabBlockSettings = new Panel
    {
      Content = blockSettingsLayout,
    };

    tabs.Pages.Add(new TabPage()
    {
      Text = Language.Strings.TemplateManagerMetadataTab,
      Content = tabMetadata,
    });
    tabs.Pages.Add(new TabPage()
    {
      Text = Language.Strings.TemplateManagerGeneralTab,
      Content = tabGeneral,
    });
    tabs.Pages.Add(new TabPage()
    {
      Text = Language.Strings.TemplateManagerLayerTab,
      Content = tabLayers,
    });
    tabs.Pages.Add(new TabPage()
    {
      Text = Language.Strings.TemplateManagerControlledVocabulariesTab,
      Content = tabControlledVocabularies,
    });
    tabs.Pages.Add(new TabPage()
    {
      Text = "Custom Fields",
      Content = tabCustomFields,
    });
    // The Block Settings page is still built in normal mode but hidden, so its controls and groups
    // exist and UpdateUI can work on them either way.
    tabs.Pages.Add(new TabPage()
    {
      Text = Language.Strings.BlockSettings,
      Content = tabBlockSettings,
      Visible = advanced,
    });

    // The tabs item is added without expansion, and the container below fixes the size at 900 by
    // 450.
    var tabsLayoutItem = new StackLayoutItem(tabs, false);

    var tabsContainer = new StackLayout()
    {
      Spacing = 5,
      HorizontalContentAlignment = HorizontalAlignment.Stretch,
      Width = 900,
      Height = 450,
      Items = { tabsLayoutItem },
    };

    var buttonPanel = new StackLayout()
    {
      Orientation = Orientation.Horizontal,
      Items = { null, btnUpdateApplyUserData },
    };

    rootLayout.Add(tabsContainer);
    rootLayout.Add(buttonPanel);

    Content = rootLayout;

    // gather
    UpdateDataStores();
    // UpdateDataStores has just filled the drop-downs; SelectedKey only finds an entry that is
    // already in a data store, so these assignments must come after it.
    var templateSettings = ValreLixPlugIn.Instance!.DocumentSettings;
    // Each stored Id is turned to text to match the Id-based ItemKeyBinding; an Id that is not in
    // the list leaves the drop-down without a selection.
    cbxTOCAnnotationStyle.SelectedKey = templateSettings.GetReportAnnotationStyleId().ToString();
    cbxDefaultTitleBlock.SelectedKey = templateSettings.GetDefaultTitleBlockInstanceDefinitionId().ToString();
    cbxDefaultStamp.SelectedKey = templateSettings.GetDefaultStampInstanceDefinitionId().ToString();
    cbxDefaultLabel.SelectedKey = templateSettings.GetDefaultLabelInstanceDefinitionId().ToString();
    cbxTitleblockLayer.SelectedKey = templateSettings.GetTitleblockLayerId().ToString();
    cbxKeyplanOutlineLayer.SelectedKey = templateSettings.GetKeyplanOutlineLayerId().ToString();
    cbxKeyplanMatchlineLayer.SelectedKey = templateSettings.GetKeyplanMatchlineLayerId().ToString();
    cbxKeyplanLabelLayer.SelectedKey = templateSettings.GetKeyplanLabelLayerId().ToString();
    cbxDetailLayer.SelectedKey = templateSettings.GetDetailLayerId().ToString();
    cbxTOCTextLayer.SelectedKey = templateSettings.GetTOCTextLayerId().ToString();
    cbxTOCBorderLayer.SelectedKey = templateSettings.GetTOCBorderLayerId().ToString();
    cbxTOCUnderlineLayer.SelectedKey = templateSettings.GetTOCUnderlineLayerId().ToString();
    tbxInitialLayoutName.Text = templateSettings.GetInitialLayoutName();
    tbxDefaultRevisionCode.Text = templateSettings.GetDefaultRevisionCode();
    // The grids receive the observable collections built from the settings; the add buttons and
    // Delete key change these same collections, and Apply writes them back.
    grdDocumentationPhases.DataStore = templateSettings.GetObservableDocumentationPhases();
    grdDrawingCategories.DataStore = templateSettings.GetObservableDrawingCategories();
    grdDrawingRegisterComment.DataStore = templateSettings.GetObservableDrawingRegisterComments();
    grdDetailType.DataStore = templateSettings.GetObservableDetailTypes();
    // The description tab edits the document's own notes, not a plugin setting.
    taDescription.Text = doc.Notes;
    // Loads the stored revision row count; the stepper range from SettingDefaults bounds what the
    // user can enter.
    nudRevisionRowCount.Value = templateSettings.GetTemplateNumberOfRevisionRowsToTranspose();
    // Each custom field's visibility and label are loaded in pairs, layout fields first and then
    // project fields, matching the order Apply saves them.
    cbxLayoutCustom1Show.Checked = templateSettings.GetTemplateLayoutCustom1Show();
    tbxLayoutCustom1Label.Text = templateSettings.GetTemplateLayoutCustom1Label();
    cbxLayoutCustom2Show.Checked = templateSettings.GetTemplateLayoutCustom2Show();
    tbxLayoutCustom2Label.Text = templateSettings.GetTemplateLayoutCustom2Label();
    cbxLayoutCustom3Show.Checked = templateSettings.GetTemplateLayoutCustom3Show();
    tbxLayoutCustom3Label.Text = templateSettings.GetTemplateLayoutCustom3Label();
    cbxProjectCustom1Show.Checked = templateSettings.GetTemplateProjectCustom1Show();
    tbxProjectCustom1Label.Text = templateSettings.GetTemplateProjectCustom1Label();
    cbxProjectCustom2Show.Checked = templateSettings.GetTemplateProjectCustom2Show();
    tbxProjectCustom2Label.Text = templateSettings.GetTemplateProjectCustom2Label();
    cbxProjectCustom3Show.Checked = templateSettings.GetTemplateProjectCustom3Show();
    tbxProjectCustom3Label.Text = templateSettings.GetTemplateProjectCustom3Label();


    //++++++tab 5+++++++
    //
    // FILTER AND LIST
    filterAndList.BeginVertical();
    // The filter drop-down sits above the list it controls; changing it reloads the list through
    // its SelectedIndexChanged handler.
    filterAndList.AddSeparateRow(new EtoLabelSeparator() { Text = Language.Strings.TemplateObjectFilter, });
    filterAndList.AddSeparateRow(eddTemplateObjectCategoryFilter);
    filterAndList.AddSeparateRow(lbInstanceDefinitions);
    // EndBeginVertical closes this vertical section and opens the next one in the same layout.
    filterAndList.EndBeginVertical();

    //
    // IDENTITY AND METADATA
    identityAndMetadata.BeginVertical();
    identityAndMetadata.AddRow(new EtoLabelSeparator() { Text = Language.Strings.TemplateObjectMetadata, });
    identityAndMetadata.EndBeginVertical();

    // Identity group
    grpIdentity = identityAndMetadata.BeginGroup(Language.Strings.Identity);
    identityAndMetadata.BeginVertical();
    // A trailing null in a DynamicLayout row takes the spare width, so the control keeps its
    // natural size on the left.
    identityAndMetadata.AddRow(lblTemplateObjectType, null);
    identityAndMetadata.AddRow(eddTemplateObjectCategory, null);
    identityAndMetadata.AddRow(lblTemplateObjectName, null);
    identityAndMetadata.AddRow(tbxTemplateObjectName, null);
    identityAndMetadata.AddRow(lblTemplateObjectDescription, null);          //template object description
    identityAndMetadata.AddRow(taTemplateObjectDescription, null);
    identityAndMetadata.EndBeginVertical();
    identityAndMetadata.EndGroup();

    // Paper size group
    grpPaperSize = identityAndMetadata.BeginGroup(Language.Strings.PaperSize);
    // Labels and steppers sit in two parallel rows, so each label lines up above its control.
    identityAndMetadata.AddRow(lblWidth, lblHeight, lblPaperSizeCode, null);
    identityAndMetadata.AddRow(nudWidth, nudHeight, tbxPaperSizeCode, null);
    identityAndMetadata.EndGroup();

    // Titleblock defaults
    grpTitleblockDefaults = identityAndMetadata.BeginGroup(Language.Strings.TitleblockSettings);
    identityAndMetadata.AddRow(lblDefaultTitleblockLabelInstanceDefinition, null);
    identityAndMetadata.AddRow(ddDefaultTitleblockLabelInstanceDefinition, null);
    identityAndMetadata.AddRow(lblNorthArrowInstanceDefinition, null);
    identityAndMetadata.AddRow(ddNorthArrowInstanceDefinition, null);
    identityAndMetadata.EndGroup();

    // Scale group
    grpScale = identityAndMetadata.BeginGroup(Language.Strings.Scale);
    // AddSeparateRow gives the "1:" label and stepper their own row so they are not stretched to
    // match the other columns of the group.
    identityAndMetadata.AddSeparateRow(new Label() { Text = "1:", }, nsScale, null);
    identityAndMetadata.EndGroup();

    // Scalebar placeholder
    grpScalebarPlaceholder = identityAndMetadata.BeginGroup($"{Language.Strings.Scalebar} - PS ({doc.PageUnitSystem})");
    // This group's title includes the document's page unit system, naming the units of the
    // paper-space values edited below.
    identityAndMetadata.AddRow(new Label() { Text = Language.Strings.ScalebarIndex }, new Label() { Text = Language.Strings.ScalebarStyleTip }, null);
    identityAndMetadata.AddRow(nsScalebarIndex, eddScalebarStyle, null);

    identityAndMetadata.AddRow(new Label() { Text = Language.Strings.ScaleBarTargetPaperWidth }, new Label() { Text = Language.Strings.ScaleBarTargetStops }, new Label() { Text = Language.Strings.ScalebarTextHeightTip });
    identityAndMetadata.AddRow(nsScalebarTargetPaperWidth, nsScalebarTargetStops, nsScalebarTextHeight);

    identityAndMetadata.AddRow(new Label() { Text = Language.Strings.ScalebarUnits }, new Label() { Text = Language.Strings.ScalebarBarHeightTip }, null);
    identityAndMetadata.AddRow(eddScalebarTargetUnits, nsScalebarBarHeight, null);
    identityAndMetadata.EndGroup();

    // Table of Contents placeholder
    grpTOCPlaceholder = identityAndMetadata.BeginGroup($"Table of Contents - PS ({doc.PageUnitSystem})");
    // The table-of-contents placeholder group also names the page unit system in its title; width
    // and font size are paper-space values.
    identityAndMetadata.AddRow(new Label() { Text = "Min Table Width" }, new Label() { Text = "Base Font Size" }, null);
    identityAndMetadata.AddRow(nsTOCMinTableWidth, nsTOCBaseFontSize, null);
    identityAndMetadata.AddRow(new Label() { Text = "Underline Style" }, cbxTOCIncludeHeaderRow, cbxTOCDrawBorder);
    identityAndMetadata.AddRow(eddTOCUnderlineStyle, null);
    identityAndMetadata.EndGroup();

    //++++++tab 0+++++++
    //
    // METADATA
    metadataLayout.BeginVertical();
    // Shows the plugin version recorded in the settings at the last Apply, as read-only text.
    metadataLayout.AddRow(new Label() { Text = Language.Strings.TargetValreLixVersion + " :" + templateSettings.GetTemplateCreatedByPluginVersion() }, null);
    metadataLayout.AddRow(new Label() { Text = Language.Strings.Description }, null);
    metadataLayout.AddRow(taDescription, null);
    metadataLayout.EndBeginVertical();

    //++++++tab 1+++++++
    //
    // STATIC DEFAULTS
    staticDefaults.BeginVertical();
    // The first row holds labels and the second the matching drop-downs and stepper, in the same
    // column order.
    staticDefaults.AddRow(lblDefaultTitleBlock, lblDefaultStamp, lblDefaultLabel, new Label() { Text = Language.Strings.RevisionRowCount }, null);
    staticDefaults.AddRow(cbxDefaultTitleBlock, cbxDefaultStamp, cbxDefaultLabel, nudRevisionRowCount, null);
    staticDefaults.EndBeginVertical();

    staticDefaults.BeginVertical();
    staticDefaults.AddRow(lblInitialLayoutName, lblDefaultRevisionCode, lblTOCAnnotationStyle, null);
    staticDefaults.AddRow(tbxInitialLayoutName, tbxDefaultRevisionCode, cbxTOCAnnotationStyle, null);
    staticDefaults.EndBeginVertical();

    //++++++tab 2+++++++
    //
    // LAYERS
    layerSettings.BeginVertical();
    // Each layer has its own label row above its drop-down, giving a single column of eight
    // pickers.
    layerSettings.AddRow(lblTitleblockLayer, null);
    layerSettings.AddRow(cbxTitleblockLayer, null);
    layerSettings.AddRow(lblDetailLayer, null);
    layerSettings.AddRow(cbxDetailLayer, null);
    layerSettings.AddRow(lblKeyplanOutlineLayer, null);
    layerSettings.AddRow(cbxKeyplanOutlineLayer, null);
    layerSettings.AddRow(lblKeyplanMatchlineLayer, null);
    layerSettings.AddRow(cbxKeyplanMatchlineLayer, null);
    layerSettings.AddRow(lblKeyplanLabelLayer, null);
    layerSettings.AddRow(cbxKeyplanLabelLayer, null);
    layerSettings.AddRow(lblTOCTextLayer, null);
    layerSettings.AddRow(cbxTOCTextLayer, null);
    layerSettings.AddRow(lblTOCBorderLayer, null);
    layerSettings.AddRow(cbxTOCBorderLayer, null);
    layerSettings.AddRow(lblTOCUnderlineLayer, null);
    layerSettings.AddRow(cbxTOCUnderlineLayer, null);
    layerSettings.EndBeginVertical();

    //++++++tab 3+++++++
    //
    // CONTROLLED VOCABULARIES
    controlledVocabularies.BeginVertical();
    // Four columns, one per vocabulary: a header label, its grid, then its add button, in the same
    // order across three rows.
    controlledVocabularies.AddRow(new Label() { Text = Language.Strings.DocumentationPhases }, new Label() { Text = Language.Strings.DrawingCategories }, new Label() { Text = Language.Strings.DrawingRegisterComment }, new Label() { Text = Language.Strings.DetailType }, null);
    controlledVocabularies.AddRow(grdDocumentationPhases, grdDrawingCategories, grdDrawingRegisterComment, grdDetailType, null);
    controlledVocabularies.AddRow(btnAddDocumentationPhases, btnAddDrawingCategory, btnDrawingRegisterComment, btnDetailType, null);
    controlledVocabularies.EndBeginVertical();

    //++++++tab 4+++++++
    //
    // Custom Fields
    customFields.BeginVertical();
    // Layout and project custom fields are built as two vertical sections with the same header row
    // and three numbered entries.
    customFields.AddRow(new EtoLabelSeparator() { Text = "Layout Custom Fields" });
    customFields.AddRow(new Label() { Text = "Field", Width = 80 }, new Label() { Text = "Visible" }, new Label() { Text = "Label" }, null);
    customFields.AddRow(new Label() { Text = "Custom 1" }, cbxLayoutCustom1Show, tbxLayoutCustom1Label, null);
    customFields.AddRow(new Label() { Text = "Custom 2" }, cbxLayoutCustom2Show, tbxLayoutCustom2Label, null);
    customFields.AddRow(new Label() { Text = "Custom 3" }, cbxLayoutCustom3Show, tbxLayoutCustom3Label, null);
    customFields.EndBeginVertical();

    customFields.BeginVertical();
    customFields.AddRow(new EtoLabelSeparator() { Text = "Project Custom Fields" });
    customFields.AddRow(new Label() { Text = "Field", Width = 80 }, new Label() { Text = "Visible" }, new Label() { Text = "Label" }, null);
    customFields.AddRow(new Label() { Text = "Custom 1" }, cbxProjectCustom1Show, tbxProjectCustom1Label, null);
    customFields.AddRow(new Label() { Text = "Custom 2" }, cbxProjectCustom2Show, tbxProjectCustom2Label, null);
    customFields.AddRow(new Label() { Text = "Custom 3" }, cbxProjectCustom3Show, tbxProjectCustom3Label, null);
    customFields.EndBeginVertical();

    // attach
    AttachEvents();
  }

  #endregion

  #region Events
  /// <summary>
  /// Runs after construction, when the groups exist, so the first UpdateUI can hide them before any
  /// block is shown.
  /// </summary>
  protected override void OnLoad(EventArgs e)
  {
    base.OnLoad(e);
    // Until the list has a selection, UpdateUI leaves every block group hidden.
    UpdateUI();
  }


  /// <summary>
  /// Writes the whole dialog back to the document inside one undo record: the selected block's
  /// metadata, the notes, each template setting and the four vocabularies. It then reloads the
  /// lists, reports success and runs the template audit.
  /// </summary>
  void BtnUpdateApplyUserData_Click(object? sender, EventArgs e)
  {
    // Holds the plugin's document settings dictionary; the setter calls below store every
    // template-wide value in it.
    ArchivableDictionary templateSettings = ValreLixPlugIn.Instance!.DocumentSettings;
    // Opening the undo record first groups all of the changes below into one undo step that is
    // closed just before the lists reload.
    uint recordId = _doc!.BeginUndoRecord(Language.Strings.ApplyingData);

    // Block-specific values are written only when a list item is chosen; the template-wide
    // settings below are saved either way.
    InstanceDefinition? idef = (InstanceDefinition?)lbInstanceDefinitions.SelectedValue;
    if (idef is not null)
    {
      // All fields of the Block Settings tab are written regardless of which groups UpdateUI has
      // hidden, so a block keeps values for groups that do not apply to its category.
      idef.UserDictionary.SetTemplateObjectCategory(eddTemplateObjectCategory.SelectedValue);
      idef.UserDictionary.SetPaperSize(nudWidth.Value, nudHeight.Value);
      idef.UserDictionary.SetScale(nsScale.Value);
      idef.UserDictionary.SetPaperSizeCode(tbxPaperSizeCode.Text);

      // The scalebar and table-of-contents setters are called on the definition itself rather than
      // on its UserDictionary.
      idef.SetScalebarPlaceholderIndex((uint)nsScalebarIndex.Value);
      idef.SetScalebarPlaceholderTargetUnits(eddScalebarTargetUnits.SelectedValue);
      idef.SetScalebarPlaceholderTargetPaperWidth(nsScalebarTargetPaperWidth.Value);
      idef.SetScalebarPlaceholderTargetStops((int)nsScalebarTargetStops.Value);
      idef.SetTemplateScalebarPlaceholderTextHeight(nsScalebarTextHeight.Value);
      idef.SetTemplateScalebarPlaceholderBarHeight(nsScalebarBarHeight.Value);
      idef.SetTemplateScalebarPlaceholderStyle(eddScalebarStyle.SelectedValue);

      idef.SetTOCPlaceholderMinTableWidth(nsTOCMinTableWidth.Value);
      // Checked is a nullable bool; GetValueOrDefault turns an undetermined state into false.
      idef.SetTOCPlaceholderIncludeHeaderRow(cbxTOCIncludeHeaderRow.Checked!.GetValueOrDefault());
      idef.SetTOCPlaceholderUnderlineStyle(eddTOCUnderlineStyle.SelectedValue);
      idef.SetTOCPlaceholderBaseFontSizePaperUnits(nsTOCBaseFontSize.Value);
      idef.SetTOCPlaceholderDrawBorder(cbxTOCDrawBorder.Checked!.GetValueOrDefault());

      // An empty selection is stored as Guid.Empty, the same convention used for every optional Id
      // in this handler.
      if (ddDefaultTitleblockLabelInstanceDefinition.SelectedValue is null)
        idef.UserDictionary.SetDefaultLabelInstanceDefinitionId(Guid.Empty);
      else
        idef.UserDictionary.SetDefaultLabelInstanceDefinitionId(((InstanceDefinition)ddDefaultTitleblockLabelInstanceDefinition.SelectedValue).Id);

      if (ddNorthArrowInstanceDefinition.SelectedValue is null)
        idef.UserDictionary.SetNorthArrowInstanceDefinitionId(Guid.Empty);
      else
        idef.UserDictionary.SetNorthArrowInstanceDefinitionId(((InstanceDefinition)ddNorthArrowInstanceDefinition.SelectedValue).Id);

      // Renames the definition and updates its description in the document table, after the
      // metadata above has been set on it.
      _doc.InstanceDefinitions.Modify(idef, tbxTemplateObjectName.Text, taTemplateObjectDescription.Text, false);

      // Sets the filter to the block's new category so the block stays visible in the list; this
      // may also raise the filter handler, which reloads the list the same way.
      eddTemplateObjectCategoryFilter.SelectedValue = eddTemplateObjectCategory.SelectedValue;
      // Reloads the list with the definitions of the edited category, so a block whose category
      // changed moves to that category's list.
      lbInstanceDefinitions.DataStore = _doc.InstanceDefinitions.FindTemplateObjectCategory(eddTemplateObjectCategory.SelectedValue);
    }

    // The notes are saved whether or not a block is selected.
    _doc.Notes = taDescription.Text;

    // Records the running plugin version in the settings; the metadata tab shows this value the
    // next time the dialog opens.
    templateSettings.SetTemplateCreatedByPluginVersion(ValreLixPlugIn.Instance!.Version);
    // The stepper holds a double; the cast drops any fraction, which DecimalPlaces 0 already
    // prevents.
    templateSettings.SetTemplateNumberOfRevisionRowsToTranspose((int)nudRevisionRowCount.Value);

    // Custom Fields
    templateSettings.SetTemplateLayoutCustom1Show(cbxLayoutCustom1Show.Checked.GetValueOrDefault());
    // Labels are trimmed before storage, so a label typed as spaces alone is saved as an empty
    // string.
    templateSettings.SetTemplateLayoutCustom1Label(tbxLayoutCustom1Label.Text.Trim());
    templateSettings.SetTemplateLayoutCustom2Show(cbxLayoutCustom2Show.Checked.GetValueOrDefault());
    templateSettings.SetTemplateLayoutCustom2Label(tbxLayoutCustom2Label.Text.Trim());
    templateSettings.SetTemplateLayoutCustom3Show(cbxLayoutCustom3Show.Checked.GetValueOrDefault());
    templateSettings.SetTemplateLayoutCustom3Label(tbxLayoutCustom3Label.Text.Trim());

    templateSettings.SetTemplateProjectCustom1Show(cbxProjectCustom1Show.Checked.GetValueOrDefault());
    templateSettings.SetTemplateProjectCustom1Label(tbxProjectCustom1Label.Text.Trim());
    templateSettings.SetTemplateProjectCustom2Show(cbxProjectCustom2Show.Checked.GetValueOrDefault());
    templateSettings.SetTemplateProjectCustom2Label(tbxProjectCustom2Label.Text.Trim());
    templateSettings.SetTemplateProjectCustom3Show(cbxProjectCustom3Show.Checked.GetValueOrDefault());
    templateSettings.SetTemplateProjectCustom3Label(tbxProjectCustom3Label.Text.Trim());


    // Every drop-down below follows the same rule: a selected item stores its Id, and no selection
    // stores Guid.Empty.
    DimensionStyle? style = (DimensionStyle?)cbxTOCAnnotationStyle.SelectedValue;
    if (style is null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetReportAnnotationStyleId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetReportAnnotationStyleId(style.Id);

    // The stamp list holds a named entry at index 0 as well as real definitions; its Id is stored
    // like any other selection.
    InstanceDefinitionGeometry? selectedDefaultStamp = (InstanceDefinitionGeometry?)cbxDefaultStamp.SelectedValue;
    if (selectedDefaultStamp is null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultStampInstanceDefinitionId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultStampInstanceDefinitionId(selectedDefaultStamp.Id);

    // Repeats the text-changed filtering at save time: for example " a-1b2c " is trimmed and
    // cleared of non-alphanumerics to "a1b2c".
    string dc = Regex.Replace(tbxDefaultRevisionCode.Text.Trim(), "[^A-Za-z0-9]+", "");
    // Takes the smaller of the cleaned length and MaxLength, so Substring never runs past the end;
    // with "a1b2c" and MaxLength 3 it is 3.
    int maxLength = tbxDefaultRevisionCode.MaxLength > dc.Length ? dc.Length : tbxDefaultRevisionCode.MaxLength;
    // "a1b2c" cut to three characters and uppercased gives "A1B"; an empty entry stays empty
    // because the length is then zero.
    dc = dc.Substring(0, maxLength).ToUpper();
    ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultRevisionCode(dc);

    // The initial layout name is only trimmed here; its character filtering and length limit are
    // done while typing.
    ValreLixPlugIn.Instance!.DocumentSettings.SetInitialLayoutName(tbxInitialLayoutName.Text.Trim());

    // Each of the eight layer settings below is written the same way, one per layer drop-down.
    Layer? selectedTitleblockLayer = (Layer?)cbxTitleblockLayer.SelectedValue!;
    if (selectedTitleblockLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetTitleblockLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetTitleblockLayerId(selectedTitleblockLayer.Id);

    Layer? selectedKeyplanOutlineLayer = (Layer?)cbxKeyplanOutlineLayer.SelectedValue!;
    if (selectedKeyplanOutlineLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetKeyplanOutlineLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetKeyplanOutlineLayerId(selectedKeyplanOutlineLayer.Id);

    Layer? selectedKeyplanMatchlineLayer = (Layer?)cbxKeyplanMatchlineLayer.SelectedValue!;
    if (selectedKeyplanMatchlineLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetKeyplanMatchlineLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetKeyplanMatchlineLayerId(selectedKeyplanMatchlineLayer.Id);

    Layer? selectedKeyplanLabelLayer = (Layer?)cbxKeyplanLabelLayer.SelectedValue!;
    if (selectedKeyplanLabelLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetKeyplanLabelLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetKeyplanLabelLayerId(selectedKeyplanLabelLayer.Id);

    Layer? selectedDetailLayer = (Layer?)cbxDetailLayer.SelectedValue!;
    if (selectedDetailLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetDetailLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetDetailLayerId(selectedDetailLayer.Id);

    Layer? selectedTOCTextLayer = (Layer?)cbxTOCTextLayer.SelectedValue!;
    if (selectedTOCTextLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetTOCTextLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetTOCTextLayerId(selectedTOCTextLayer.Id);

    Layer? selectedTOCBorderLayer = (Layer?)cbxTOCBorderLayer.SelectedValue!;
    if (selectedTOCBorderLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetTOCBorderLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetTOCBorderLayerId(selectedTOCBorderLayer.Id);

    Layer? selectedTOCUnderlineLayer = (Layer?)cbxTOCUnderlineLayer.SelectedValue!;
    if (selectedTOCUnderlineLayer == null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetTOCUnderlineLayerId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetTOCUnderlineLayerId(selectedTOCUnderlineLayer.Id);

    // The default title block and default label are document-wide settings, separate from the
    // label and north arrow Ids stored on the selected title block above.
    InstanceDefinition? selectedDefaultTitleBlockInstanceDefinition = (InstanceDefinition?)cbxDefaultTitleBlock.SelectedValue;
    if (selectedDefaultTitleBlockInstanceDefinition is null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultTitleBlockInstanceDefinitionId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultTitleBlockInstanceDefinitionId(selectedDefaultTitleBlockInstanceDefinition.Id);

    InstanceDefinition? selectedDefaultLabelInstanceDefinition = (InstanceDefinition?)cbxDefaultLabel.SelectedValue;
    if (selectedDefaultLabelInstanceDefinition is null)
      ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultLabelInstanceDefinitionId(Guid.Empty);
    else
      ValreLixPlugIn.Instance!.DocumentSettings.SetDefaultLabelInstanceDefinitionId(selectedDefaultLabelInstanceDefinition.Id);

    // The grid data stores are the observable collections loaded in the constructor, including
    // rows added or deleted since then.
    ValreLixPlugIn.Instance!.DocumentSettings.SetDocumentationPhases(grdDocumentationPhases.DataStore!);
    ValreLixPlugIn.Instance!.DocumentSettings.SetDrawingCategories(grdDrawingCategories.DataStore!);
    ValreLixPlugIn.Instance!.DocumentSettings.SetDrawingRegisterComments(grdDrawingRegisterComment.DataStore!);
    ValreLixPlugIn.Instance!.DocumentSettings.SetDetailTypes(grdDetailType.DataStore!);

    // Closing the undo record here covers every change above as one step.
    _doc.EndUndoRecord(recordId);
    // Reloads the drop-downs and the block list so renamed or recategorized definitions appear
    // with their new values.
    UpdateDataStores();
    // The success message is shown before the audit, so it appears even when the audit then
    // reports problems.
    MessageBox.Show(Language.Strings.SuccessfulTemplateSave, Language.Strings.Information, MessageBoxType.Information);

    // The audit runs on the saved data; a failed check only shows its message and does not undo
    // the save.
    if (!templateSettings.IsValidValreLixTemplate(_doc, out string msg))
    {
      MessageBox.Show(msg, Language.Strings.TemplateAuditError, MessageBoxType.Information);
    }
  }

  /// <summary>
  /// Removes every handler that AttachEvents adds; OnClosing calls it so no handler runs while the
  /// dialog shuts down.
  /// </summary>
  void DetachEvents()
  {
    //GENERAL
    eddTemplateObjectCategory.SelectedValueChanged -= EddTemplateObjectCategory_SelectedValueChanged;
    btnUpdateApplyUserData.Click -= BtnUpdateApplyUserData_Click;

    //FILTER AND LIST
    eddTemplateObjectCategoryFilter.SelectedIndexChanged -= EddTemplateObjectCategoryFilter_SelectedIndexChanged;
    lbInstanceDefinitions.SelectedValueChanged -= LbInstanceDefinitions_SelectedValueChanged;

    //STATIC DEFAULTS
    tbxDefaultRevisionCode.TextChanged -= TbxDefaultRevisionCode_TextChanged;
    tbxInitialLayoutName.TextChanged -= TbxInitialLayoutName_TextChanged;

    //CONTROLLED VOCABULARIES
    btnAddDocumentationPhases.Click -= BtnAddDocumentationPhases_Click;
    btnAddDrawingCategory.Click -= BtnAddDrawingCategory_Click;
    btnDrawingRegisterComment.Click -= BtnDrawingRegisterComment_Click;
    btnDetailType.Click -= BtnDetailType_Click;
    grdDetailType.KeyUp -= GrdStringWrapper_KeyUp;
    grdDrawingRegisterComment.KeyUp -= GrdStringWrapper_KeyUp;
    grdDrawingCategories.KeyUp -= GrdKVP_KeyUp;
    grdDocumentationPhases.KeyUp -= GrdKVP_KeyUp;
  }

  /// <summary>
  /// Handlers are attached once the controls have their starting values, so setting those values in
  /// the constructor does not trigger them.
  /// </summary>
  void AttachEvents()
  {
    // Detaching first means a repeated call never subscribes a handler twice.
    DetachEvents();

    //GENERAL
    eddTemplateObjectCategory.SelectedValueChanged += EddTemplateObjectCategory_SelectedValueChanged;
    btnUpdateApplyUserData.Click += BtnUpdateApplyUserData_Click;

    //FILTER AND LIST
    eddTemplateObjectCategoryFilter.SelectedIndexChanged += EddTemplateObjectCategoryFilter_SelectedIndexChanged;
    lbInstanceDefinitions.SelectedValueChanged += LbInstanceDefinitions_SelectedValueChanged;

    //STATIC DEFAULTS
    tbxDefaultRevisionCode.TextChanged += TbxDefaultRevisionCode_TextChanged;
    tbxInitialLayoutName.TextChanged += TbxInitialLayoutName_TextChanged;

    //CONTROLLED VOCABULARIES
    btnAddDocumentationPhases.Click += BtnAddDocumentationPhases_Click;
    btnAddDrawingCategory.Click += BtnAddDrawingCategory_Click;
    btnDrawingRegisterComment.Click += BtnDrawingRegisterComment_Click;
    btnDetailType.Click += BtnDetailType_Click;
    grdDetailType.KeyUp += GrdStringWrapper_KeyUp;
    grdDrawingRegisterComment.KeyUp += GrdStringWrapper_KeyUp;
    grdDrawingCategories.KeyUp += GrdKVP_KeyUp;
    grdDocumentationPhases.KeyUp += GrdKVP_KeyUp;
  }

  /// <summary>
  /// Keeps the initial layout name uppercase, limited to a small set of characters and at most
  /// MaxLength long while the user types, and keeps the caret in range.
  /// </summary>
  void TbxInitialLayoutName_TextChanged(object? sender, EventArgs e)
  {
    // The caret is read before the text is replaced, so it can be put back near where the user was
    // typing.
    int caretIndex = tbxInitialLayoutName.CaretIndex;

    // Keeps letters, digits, underscore, tilde, hyphen, dot and space; because the text is trimmed
    // first, a space typed at the end vanishes at once and can only be inserted between other
    // characters.
    string dc = Regex.Replace(tbxInitialLayoutName.Text.Trim(), "[^A-Za-z0-9_~\\-\\.\\ ]+", "");
    // The limit is the cleaned length or MaxLength, whichever is smaller; for "sheet#01/ab" the
    // cleaned "sheet01ab" is 9 long, under the limit of 10.
    int maxLength = tbxInitialLayoutName.MaxLength > dc.Length ? dc.Length : tbxInitialLayoutName.MaxLength;
    dc = dc.Substring(0, maxLength).ToUpper();

    // Text is assigned only when it differs, so if the assignment raises TextChanged again, the
    // second pass finds matching text and stops.
    if (tbxInitialLayoutName.Text != dc)
    {
      tbxInitialLayoutName.Text = dc;
    }

    // Limits the saved caret to the new length; if two characters were removed from the end, the
    // caret moves back to the new end.
    caretIndex = caretIndex > maxLength ? maxLength : caretIndex;
    tbxInitialLayoutName.CaretIndex = caretIndex;
  }

  /// <summary>
  /// Shared by both code-and-name grids; the sender tells which grid's collection to change.
  /// </summary>
  void GrdKVP_KeyUp(object? sender, KeyEventArgs e)
  {
    GridView<KVP> grd = (GridView<KVP>)sender!;
    // Delete removes only the selected row, and nothing happens when no row is selected; the
    // removal shows in the grid because the store is an observable collection.
    if (e.Key == Keys.Delete && grd.SelectedItem != null)
    {
      ((ObservableCollection<KVP>)grd.DataStore!).Remove(grd.SelectedItem);
    }
  }

  /// <summary>
  /// Same Delete-key handling for the two single-column grids, whose rows are StringWrapper items.
  /// </summary>
  void GrdStringWrapper_KeyUp(object? sender, KeyEventArgs e)
  {
    GridView<StringWrapper> grd = (GridView<StringWrapper>)sender!;
    if (e.Key == Keys.Delete && grd.SelectedItem != null)
    {
      ((ObservableCollection<StringWrapper>)grd.DataStore!).Remove(grd.SelectedItem);
    }
  }

  /// <summary>
  /// Same live filtering as the layout name, but only letters and digits are kept and MaxLength is
  /// 3.
  /// </summary>
  void TbxDefaultRevisionCode_TextChanged(object? sender, EventArgs e)
  {
    int caretIndex = tbxDefaultRevisionCode.CaretIndex;

    // For "r-2x" the hyphen is removed, giving "r2x", which uppercases to "R2X".
    string dc = Regex.Replace(tbxDefaultRevisionCode.Text.Trim(), "[^A-Za-z0-9]+", "");
    int maxLength = tbxDefaultRevisionCode.MaxLength > dc.Length ? dc.Length : tbxDefaultRevisionCode.MaxLength;
    dc = dc.Substring(0, maxLength).ToUpper();

    // Assigning only on a change stops the handler from repeating itself when the new text raises
    // TextChanged.
    if (tbxDefaultRevisionCode.Text != dc)
    {
      tbxDefaultRevisionCode.Text = dc;
    }

    caretIndex = caretIndex > maxLength ? maxLength : caretIndex;
    tbxDefaultRevisionCode.CaretIndex = caretIndex;
  }

  /// <summary>
  /// Changing the category on the edit side only changes which groups are visible; nothing is
  /// stored until Apply.
  /// </summary>
  void EddTemplateObjectCategory_SelectedValueChanged(object? sender, EventArgs e)
  {
    UpdateUI();
  }

  /// <summary>
  /// Copies the stored metadata of the newly selected block into every Block Settings control, then
  /// calls UpdateUI to show the groups for its category.
  /// </summary>
  void LbInstanceDefinitions_SelectedValueChanged(object? sender, EventArgs e)
  {
    InstanceDefinition? idef = (InstanceDefinition?)lbInstanceDefinitions.SelectedValue;
    // A cleared selection, as when the list is reloaded, leaves the controls holding the previous
    // block's values.
    if (idef is null) { return; }

    // Setting the category here raises its change handler, which also calls UpdateUI.
    eddTemplateObjectCategory.SelectedValue = idef.GetTemplateObjectCategory();
    ddNorthArrowInstanceDefinition.SelectedKey = idef.GetNorthArrowInstanceDefinitionId().ToString();
    ddDefaultTitleblockLabelInstanceDefinition.SelectedKey = idef.GetDefaultLabelInstanceDefinitionId().ToString();
    eddScalebarTargetUnits.SelectedValue = idef.GetScalebarPlaceholderTargetUnits();

    tbxTemplateObjectName.Text = idef.Name;
    taTemplateObjectDescription.Text = idef.Description;

    // The paper size is read as a pair: Item1 is the width and Item2 the height, in that order.
    nudWidth.Value = idef.GetPaperSize().Item1;
    nudHeight.Value = idef.GetPaperSize().Item2;
    nsScale.Value = idef.GetScale();
    tbxPaperSizeCode.Text = idef.GetPaperSizeCode();

    nsScalebarIndex.Value = idef.GetScalebarPlaceholderIndex();
    nsScalebarTargetPaperWidth.Value = idef.GetScalebarPlaceholderTargetPaperWidth();
    nsScalebarTargetStops.Value = idef.GetScalebarPlaceholderTargetStops();
    nsScalebarTextHeight.Value = idef.GetTemplateScalebarPlaceholderTextHeightPt();
    nsScalebarBarHeight.Value = idef.GetTemplateScalebarPlaceholderBarHeight();
    eddScalebarStyle.SelectedValue = idef.GetTemplateScalebarPlaceholderStyle();

    nsTOCMinTableWidth.Value = idef.GetTOCPlaceholderMinTableWidth();
    cbxTOCIncludeHeaderRow.Checked = idef.GetTOCPlaceholderIncludeHeaderRow();
    eddTOCUnderlineStyle.SelectedValue = idef.GetTOCPlaceholderUnderlineStyle();
    nsTOCBaseFontSize.Value = idef.GetTOCPlaceholderBaseFontSizePaperUnits();
    cbxTOCDrawBorder.Checked = idef.GetTOCPlaceholderDrawBorder();

    // A final refresh once every value is loaded, since the category handler ran before the other
    // fields were set.
    UpdateUI();
  }

  /// <summary>
  /// Reloads the block list with the definitions of the chosen filter category, then refreshes
  /// group visibility for the new selection.
  /// </summary>
  void EddTemplateObjectCategoryFilter_SelectedIndexChanged(object? sender, EventArgs e)
  {
    // The list is rebuilt from the document each time, so definitions added or recategorized
    // elsewhere appear on the next filter change.
    lbInstanceDefinitions.DataStore = _doc!.InstanceDefinitions.FindTemplateObjectCategory(eddTemplateObjectCategoryFilter.SelectedValue);

    UpdateUI();
  }
  #endregion

  #region Helpers
  /// <summary>
  /// Fills each drop-down and list from the current document tables; the constructor calls it
  /// before stored keys are selected, and Apply calls it after saving.
  /// </summary>
  void UpdateDataStores()
  {
    // Does nothing once closing has begun, so a late call does not touch a dialog that is being
    // torn down.
    if (_isClosing) { return; }

    // Annotation styles come straight from the document's dimension style table.
    cbxTOCAnnotationStyle.DataStore = _doc!.DimStyles;
    cbxDefaultTitleBlock.DataStore = _doc!.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.TitleBlock);
    cbxDefaultLabel.DataStore = _doc!.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.Label);
    // The block list follows whatever category the filter currently shows.
    lbInstanceDefinitions.DataStore = _doc!.InstanceDefinitions.FindTemplateObjectCategory(eddTemplateObjectCategoryFilter.SelectedValue);

    ddDefaultTitleblockLabelInstanceDefinition.DataStore = _doc!.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.Label);
    // All eight layer drop-downs share the document's layer table as their data store.
    cbxTitleblockLayer.DataStore = _doc!.Layers;
    cbxKeyplanOutlineLayer.DataStore = _doc!.Layers;
    cbxKeyplanMatchlineLayer.DataStore = _doc!.Layers;
    cbxKeyplanLabelLayer.DataStore = _doc!.Layers;
    cbxDetailLayer.DataStore = _doc!.Layers;
    cbxTOCTextLayer.DataStore = _doc!.Layers;
    cbxTOCBorderLayer.DataStore = _doc!.Layers;
    cbxTOCUnderlineLayer.DataStore = _doc!.Layers;
    ddNorthArrowInstanceDefinition.DataStore = _doc!.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.NorthArrow);

    // A plain list is built so an extra entry can be placed ahead of the stamp definitions found
    // in the document.
    List<InstanceDefinitionGeometry> stamps = new();
    foreach (InstanceDefinition stamp in _doc!.InstanceDefinitions.FindTemplateObjectCategory(TemplateObjectCategory.Stamp))
    {
      stamps.Add(stamp);
    }
    // Puts a named no-stamp entry at the top, so the user can pick it instead of a real stamp
    // definition.
    stamps.Insert(0, new InstanceDefinitionGeometry { Name = Language.Strings.NoStamp });
    cbxDefaultStamp.DataStore = stamps;
  }

  /// <summary>
  /// Marks the dialog as closing before detaching handlers, so any refresh that still runs returns
  /// early, then saves the window position.
  /// </summary>
  protected override void OnClosing(CancelEventArgs e)
  {
    _isClosing = true;
    DetachEvents();
    this.SavePosition();

    base.OnClosing(e);
  }

  /// <summary>
  /// The saved window position is restored only after loading finishes, when the window is fully
  /// built.
  /// </summary>
  protected override void OnLoadComplete(EventArgs e)
  {
    base.OnLoadComplete(e);
    this.RestorePosition();
  }

  /// <summary>
  /// Adds a row whose text is the current row count, then selects it and opens it for editing; with
  /// three rows the new text is "3" at index 3.
  /// </summary>
  void BtnDetailType_Click(object? sender, EventArgs e)
  {
    ObservableCollection<StringWrapper> dataStore = (ObservableCollection<StringWrapper>)grdDetailType.DataStore!;
    dataStore.Add(new StringWrapper($"{dataStore.Count()}"));
    grdDetailType.SelectRow(dataStore.Count - 1);
    grdDetailType.BeginEdit(dataStore.Count - 1, 0);
  }

  /// <summary>
  /// Same add pattern for drawing register comments: append a row numbered by the count, select it
  /// and begin editing its only column.
  /// </summary>
  void BtnDrawingRegisterComment_Click(object? sender, EventArgs e)
  {
    ObservableCollection<StringWrapper> dataStore = (ObservableCollection<StringWrapper>)grdDrawingRegisterComment.DataStore!;
    dataStore.Add(new StringWrapper($"{dataStore.Count}"));
    grdDrawingRegisterComment.SelectRow(dataStore.Count - 1);
    grdDrawingRegisterComment.BeginEdit(dataStore.Count - 1, 0);
  }

  /// <summary>
  /// Appends a code-and-name row with the count as its code and an empty name, then starts editing
  /// the code cell in column 0.
  /// </summary>
  void BtnAddDrawingCategory_Click(object? sender, EventArgs e)
  {
    ObservableCollection<KVP> dataStore = (ObservableCollection<KVP>)grdDrawingCategories.DataStore!;
    dataStore.Add(new KVP($"{dataStore.Count}", ""));
    grdDrawingCategories.SelectRow(dataStore.Count - 1);
    grdDrawingCategories.BeginEdit(dataStore.Count - 1, 0);
  }

  /// <summary>
  /// Same as the drawing category add: code set to the count, empty name, row selected and code
  /// cell opened for editing.
  /// </summary>
  void BtnAddDocumentationPhases_Click(object? sender, EventArgs e)
  {
    ObservableCollection<KVP> dataStore = (ObservableCollection<KVP>)grdDocumentationPhases.DataStore!;
    dataStore.Add(new KVP($"{dataStore.Count}", ""));
    grdDocumentationPhases.SelectRow(dataStore.Count - 1);
    grdDocumentationPhases.BeginEdit(dataStore.Count - 1, 0);
  }

  /// <summary>
  /// Hides all six block groups, then shows the ones that fit the category in the edit drop-down.
  /// It returns early while closing, and when no block is selected.
  /// </summary>
  void UpdateUI()
  {
    // Skipped after OnClosing, because the change handlers may still fire while the window closes.
    if (_isClosing) { return; }

    // Everything is hidden first so each case only needs to list what it shows.
    grpIdentity.GroupBox.Visible = false;
    grpPaperSize.GroupBox.Visible = false;
    grpScale.GroupBox.Visible = false;
    grpTitleblockDefaults.GroupBox.Visible = false;
    grpScalebarPlaceholder.GroupBox.Visible = false;
    grpTOCPlaceholder.GroupBox.Visible = false;

    // this may happen if templates are empty
    if (lbInstanceDefinitions.SelectedValue is null) { return; }

    // With no block selected the early return above leaves every group hidden; otherwise the
    // category chosen for editing, not the filter, decides the layout.
    switch (eddTemplateObjectCategory.SelectedValue)
    {
      case TemplateObjectCategory.Callout:
        grpIdentity.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.Label:
        grpIdentity.GroupBox.Visible = true;
        break;

      // Only title blocks show paper size and the title block defaults, the label and north arrow
      // pickers that Apply stores on the block.
      case TemplateObjectCategory.TitleBlock:
        grpIdentity.GroupBox.Visible = true;
        grpPaperSize.GroupBox.Visible = true;
        grpTitleblockDefaults.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.Stamp:
        grpIdentity.GroupBox.Visible = true;
        break;

      // Scalebars add the scale group, whose value is the denominator after "1:".
      case TemplateObjectCategory.Scalebar:
        grpIdentity.GroupBox.Visible = true;
        grpScale.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.NorthArrow:
        grpIdentity.GroupBox.Visible = true;
        break;

      // Scalebar placeholders show the placement settings: index, style, target width, stops, text
      // and bar heights, and units.
      case TemplateObjectCategory.ScalebarPlaceholder:
        grpIdentity.GroupBox.Visible = true;
        grpScalebarPlaceholder.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.TableOfContents:
        grpIdentity.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.Detail:
        grpIdentity.GroupBox.Visible = true;
        break;

      // Table of contents placeholders show the minimum width, base font size, underline style,
      // header row and border settings.
      case TemplateObjectCategory.TableOfContentsPlaceholder:
        grpIdentity.GroupBox.Visible = true;
        grpTOCPlaceholder.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.NorthArrowPlaceholder:
        grpIdentity.GroupBox.Visible = true;
        break;

      case TemplateObjectCategory.StampPlaceholder:
        grpIdentity.GroupBox.Visible = true;
        break;

      // Unassigned blocks still show the identity group, so a category can be chosen for them.
      case TemplateObjectCategory.Unassigned:
        grpIdentity.GroupBox.Visible = true;
        break;

      // Any category not listed keeps every group hidden.
      default:
        break;
    }
  }
  #endregion
}

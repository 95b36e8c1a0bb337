/*
 * Keeps the plug-in's document-level state and event wiring in Rhino. A settings dictionary and a
 * cached template 3dm are held in fields for the current document. When another document becomes
 * current, they are parked in a map keyed by runtime serial number and restored on return. The
 * template loads lazily through TemplateFileCache, and a successful load attaches the object, view
 * and table handlers. Those handlers only push object/action pairs onto a queue. The idle handler
 * drains that queue in ProcessUpdateQueue, rebuilding title blocks, detail labels and generated
 * tables of contents, then refreshing the panel. Settings and template bytes are written into the
 * document archive and read back from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using TELSAZO.Pack.Language;
using Eto.Drawing;
using LicenseSpring;
using Newtonsoft.Json;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Rhino.UI.Controls;
using static TELSAZO.Pack.ValreLixPlugIn;
using File3dm = Rhino.FileIO.File3dm;
using Path = System.IO.Path;
using PointF = System.Drawing.PointF;
using TELSAZO.Core.Domain.Enums;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino;
using Rhino.Commands;
using Serilog;
using Command = Rhino.Commands.Command;
using Line = Rhino.Geometry.Line;
using TELSAZO.Common.UI.Dialogs;
using TELSAZO.Pack.Data;
using TELSAZO.Pack.Extensions;
using TELSAZO.Pack.UI;
using TELSAZO.Pack.Utilities;
using static TELSAZO.Pack.Data.ObjectQueueAction;
using DialogResult = Eto.Forms.DialogResult;
using MessageBox = Eto.Forms.MessageBox;
using MessageBoxButtons = Eto.Forms.MessageBoxButtons;
using MessageBoxDefaultButton = Eto.Forms.MessageBoxDefaultButton;
using MessageBoxType = Eto.Forms.MessageBoxType;
using TextAlignment = Eto.Forms.TextAlignment;

namespace TELSAZO.Pack
{
	///<summary>
	///<para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived class. DO NOT create instances of this class yourself.</para>
	///</summary>
	public class ValreLixPlugIn : PlugIn
	{
		/// <summary>
		/// Version stamped at the start of the plug-in's archive chunk. ReadDocument,
		/// Read3dmPlugInData and Read3dmPlugInDataForValidation read data only when both parts
		/// match exactly, so changing either makes previously stored data be skipped.
		/// </summary>
		internal const int USER_DATA_VERSION_MAJOR = 1;
		internal const int USER_DATA_VERSION_MINOR = 0;

		/// <summary>
		/// Settings for the document in Document. The instance is swapped whenever the current
		/// document changes, so callers should read it through this property rather than keep a
		/// reference.
		/// </summary>
		internal ArchivableDictionary DocumentSettings { get; private set; }
		/// <summary>
		/// Scratch dictionary filled only by Read3dmPlugInDataForValidation, which clears it first.
		/// It holds the last template read for checking and never changes the live settings.
		/// </summary>
		internal ArchivableDictionary DocumentSettingsForValidation { get; private set; }

		/// <summary>
		/// Set by Update, UpdatePack and Delete work in the queue. ProcessUpdateQueue refreshes the
		/// panel once at the end of a pass when it is true, then resets it.
		/// </summary>
		bool ui_refresh_required;
		internal bool UIRefreshRequired
		{
			get => ui_refresh_required;
			set => ui_refresh_required = value;
		}


		/// <summary>
		/// Template for the current document; null means no template is loaded. TemplateIsAttached
		/// and InitialisedForValreLix both test only this field.
		/// </summary>
		File3dm _template_file_cache;
		/// <summary>
		/// The template object whose serialized bytes are held in _template_file_cache_bytes.
		/// WriteDocument compares it by reference to decide whether those bytes still match the
		/// cache.
		/// </summary>
		File3dm _template_file_cache_bytes_source;
		byte[] _template_file_cache_bytes;
		internal bool TemplateIsAttached => _template_file_cache != null;

		internal bool CurrentDocumentIsTELSAZOTemplate => DocumentSettings?.GetIsTELSAZOTemplate()==true;

		/// <summary>
		/// Returns true after warning the user when the current document is itself marked as a
		/// template, so callers can stop before attaching a template to it.
		/// </summary>
		internal bool BlockTemplateAttachmentIfTELSAZOTemplate()
		{
			if (!CurrentDocumentIsTELSAZOTemplate)
				return false;

			TelsazoMessageBox.Show(RhinoEtoApp.MainWindow, new TelsazoMessageBoxOptions
			{ BrandIcon = TELSAZO.Pack.Resources.ResourceManager.appicon_eto }, Strings.CannotAttachTemplateToTemplateDocument, MessageBoxButtons.OK, MessageBoxType.Warning, MessageBoxDefaultButton.OK);

			return true;
		}

		/// <summary>
		/// Reattaches the template from its stored path. The path is saved around
		/// DisassociateTemplate because that call clears it, and reading TemplateFileCache then
		/// loads the file again from that path. On success a whole-document UpdatePack is queued
		/// for the next idle pass.
		/// </summary>
		internal Result ReloadTemplate(RhinoDoc doc)
		{
			if (this.BlockTemplateAttachmentIfTELSAZOTemplate())
				return Result.Failure;
			

			if (TemplateIsAttached)
			{
				var template_file_path = DocumentSettings.GetTemplateFilePath();
				DisassociateTemplate();
				DocumentSettings.SetTemplateFilePath(template_file_path);
			}

			// The getter does the actual reload here and yields null after any load, validation or
			// unit failure.
			if (TemplateFileCache == null)
			{
				RhinoApp.WriteLine(Strings.CouldNotLoadTemplate);
				return Result.Failure;
			}
			else
			{
				RhinoApp.WriteLine(Strings.SuccessLoadingTemplateCache);
				EnqueueUnique(doc, QueueAction.UpdatePack);
				return Result.Success;
			}
		}

		

		/// <summary>
		/// Provides access to the single VALRELIX Template archive file.
		/// </summary>
		/// <remarks>If no template is attached, it will return NULL. The cache will auto attach the template file on first request.</remarks>
		internal File3dm TemplateFileCache
		{
			// The file work runs only while the field is null. Once a template is loaded, each
			// read just re-attaches the handlers and returns the same object.
			get
			{
				if (_template_file_cache == null)
				{
					//we don't want to read a template file if we specifically know that this is the template
					if (CurrentDocumentIsTELSAZOTemplate)
						return null;

					try
					{
						TemplateManagementHelpers.EnsureDefaultTemplatesExist();

						// A path stored in the document settings wins. Only without one is a
						// default chosen from the document's measurement system; no case matches
						// other systems, so the path then stays null for the read below.
						var template_file_path = DocumentSettings.GetTemplateFilePath();
						if (template_file_path == null)
						{
							switch (Document.GetMeasurementSystem())
							{
								
								case MeasurementSystem.Metric:
									// The user's chosen template is used only if the file exists.
									// Otherwise the built-in default for the same system is taken;
									// for example, a missing metric user file falls back to
									// METRIC_TEMPLATE_FILE_PATH.
									template_file_path = Settings.GetMetricTemplateFilePath();
									if (!System.IO.File.Exists(template_file_path))
									{
										template_file_path = TELSAZO.Pack.Data.SettingDefaults.METRIC_TEMPLATE_FILE_PATH;
									}
									break;
								case MeasurementSystem.Imperial:
									template_file_path = Settings.GetImperialTemplateFilePath();
									if (!System.IO.File.Exists(template_file_path))
									{
										template_file_path = TELSAZO.Pack.Data.SettingDefaults.IMPERIAL_TEMPLATE_FILE_PATH;
									}
									break;
							}
						}

						var template_file = File3dm.Read(template_file_path);
						// A template failing the structure check detaches the handlers, so the
						// idle queue stops draining. Nothing is cached, so the next read tries the
						// file again.
						if (!template_file.GetIsValidValreLixTemplate(out var error_message))
						{
							DetachDocumentEventHandlers();
							TelsazoMessageBox.Show(RhinoEtoApp.MainWindow, new TelsazoMessageBoxOptions
							{ BrandIcon = TELSAZO.Pack.Resources.ResourceManager.appicon_eto }, Strings.InvalidTemplate + "\n\n" + error_message, MessageBoxButtons.OK, MessageBoxType.Warning, MessageBoxDefaultButton.OK);
							return null;
						}

						// On a unit mismatch with the active document the user chooses. Yes copies
						// the template's page unit system into the document and continues loading;
						// No aborts with nothing cached.
						var units_valid=template_file.GetAreValreLixTemplateUnitsValid(RhinoDoc.ActiveDoc, out var error_message_units);
						if(!units_valid)
						{
							var do_switch = MessageBox.Show(RhinoEtoApp.MainWindow, error_message_units ?? "", MessageBoxButtons.YesNo, MessageBoxType.Error, MessageBoxDefaultButton.No);

							if (do_switch == DialogResult.Yes)
							{
								RhinoDoc.ActiveDoc.PageUnitSystem = template_file.Settings.PageUnitSystem;
							}
							else
							{
								TelsazoMessageBox.Show(RhinoEtoApp.MainWindow, new TelsazoMessageBoxOptions
								{ BrandIcon = TELSAZO.Pack.Resources.ResourceManager.appicon_eto }, Strings.TemplateImportAborted, MessageBoxButtons.OK, MessageBoxType.Information, MessageBoxDefaultButton.OK);
								return null;
							}
						}

						// Assigned only after both checks pass, so a file rejected above never
						// reaches the field.
						_template_file_cache = template_file;

						// Copies this plug-in's own data block from the template into
						// DocumentSettings through Read3dmPlugInData. Blocks written by other
						// plug-ins fail the id comparison and are skipped.
						foreach (var plugin_data in _template_file_cache.PlugInData)
						{
							if (Id == plugin_data.PlugInId)
							{
								_template_file_cache.PlugInData.TryRead(plugin_data, Read3dmPlugInData);
							}
						}
					}
					catch
					{
						// Any exception while reading, validating or copying data lands here.
						// Handlers are detached and the not-found warning is shown, whatever the
						// actual cause.
						DetachDocumentEventHandlers();
						TelsazoMessageBox.Show(RhinoEtoApp.MainWindow, new TelsazoMessageBoxOptions()
						{ BrandIcon = TELSAZO.Pack.Resources.ResourceManager.appicon_eto }, Strings.TemplateFileNotFoundWarning, MessageBoxButtons.OK, MessageBoxType.Error, MessageBoxDefaultButton.OK);
						return null;
					}
				}

				// AttachDocumentEventHandlers detaches first, so calling it on every read does not
				// stack subscriptions.
				AttachDocumentEventHandlers();
				return _template_file_cache;
			}
			set
			{
				// Unlike direct writes to the backing field, assigning through this setter also
				// records the new cache for the current document in _docStateMap.
				_template_file_cache = value;

				if (Document != null)
				{
					_docStateMap[Document.RuntimeSerialNumber] = new DocState { Cache = _template_file_cache, Settings = DocumentSettings };
				}
			}
		}

		internal bool InitialisedForValreLix => _template_file_cache != null;

		/// <summary>
		/// Returns false and changes nothing when no template is loaded. Otherwise it disposes the
		/// template, records the empty state for the current document and clears the stored path.
		/// The next TemplateFileCache read then falls back to the measurement-system default unless
		/// a path is set again, as ReloadTemplate does.
		/// </summary>
		internal bool DisassociateTemplate()
		{
			if (InitialisedForValreLix)
			{
				DetachDocumentEventHandlers();

				_template_file_cache?.Dispose();
				_template_file_cache = null;

				if (Document != null)
				{
					_docStateMap[Document.RuntimeSerialNumber] = new DocState { Cache = null, Settings = DocumentSettings };
				}

				DocumentSettings.SetTemplateFilePath(null);

				RhinoDoc.InstanceDefinitionTableEvent += RhinoDoc_InstanceDefinitionTableEvent;
				return true;
			}

			return false;
		}

		private PlugIn DOCOpalettePlugin { get; set; }

		/// <summary>
		/// Reports whether another loaded plug-in, found by id and cached once found, is busy with
		/// file exports, by reading its ProcessingFileExports property through reflection. Returns
		/// false when that plug-in is not loaded; RhinoDoc_ModifyObjectAttributes ignores detail
		/// changes while this is true.
		/// </summary>
		internal bool DOCOpaletteIsProcessing
		{
			get
			{
				if (DOCOpalettePlugin == null)
				{
					DOCOpalettePlugin = PlugIn.Find(Guid.Parse("764FC928-B0BD-493E-9251-234A38725BC5"));

					if (DOCOpalettePlugin == null)
						return false;
				}

				return (bool)DOCOpalettePlugin.GetType().GetProperty("ProcessingFileExports").GetValue(DOCOpalettePlugin);
			}
		}

		/// <summary>
		/// Maps each page view's active viewport id to its drawing title. A null document gives
		/// null. If any step throws, for example Add on a repeated key, the entries added so far
		/// are returned.
		/// </summary>
		public Dictionary<Guid, string> GetValreLixDrawingTitles(RhinoDoc doc)
		{
			var result_dictionary = new Dictionary<Guid, string>();

			if (doc == null) return null;

			try
			{
				foreach (var view in doc.Views.GetPageViews())
					result_dictionary.Add(view.ActiveViewportID, view.GetDrawingTitle());
			}
			catch
			{
			}

			return result_dictionary;
		}
		internal RhinoDoc Document { get; private set; }

		/// <summary>
		/// Both read the version resource of the loaded plug-in assembly file on every call.
		/// </summary>
		public string AssemblyInformationalVersion => FileVersionInfo.GetVersionInfo(Assembly.Location).ProductVersion;
		public string AssemblyLegalCopyright => FileVersionInfo.GetVersionInfo(Assembly.Location).LegalCopyright;

		/// <summary>
		/// Counts pending entries, including ones held back because no template is loaded or the
		/// license check fails.
		/// </summary>
		public int QueueLength => sheet_object_update_queue.Count;

		/// <summary>
		/// Reset to false at the start of each ProcessUpdateQueue pass. The views are redrawn at
		/// the end of the pass only when something set it in between.
		/// </summary>
		internal bool GeometryModifiedThisIdlePass
		{
			get;
			set;
		}

		/// <summary>Set while the plug-in itself replaces template blocks (Rebuild), so the purge guard lets them go.</summary>
		internal bool ReplacingTemplateBlocks { get; set; }

		/// <summary>
		/// When set, RhinoDoc_EndOpenDocumentInitialViewUpdate returns at once and clears
		/// _audit_requested. A full save then sets _audit_requested instead.
		/// </summary>
		bool _ignore_audit;
		public bool IgnoreAudit
		{
			get => _ignore_audit;
			set => _ignore_audit = value;
		}

		/// <summary>
		/// Loads at startup the first time Rhino runs after the plug-in's version differs from the
		/// one OnShutdown stored; with the same version it loads only when needed.
		/// </summary>
		public override PlugInLoadTime LoadTime
		{
			get
			{
				var current_version = AssemblyInformationalVersion;
				var last_used_version = Settings.GetLastUsedPluginInformationalVersion();

				return current_version == last_used_version ?
					   PlugInLoadTime.WhenNeeded :
					   PlugInLoadTime.AtStartup;
			}
		}

		/// <summary>
		/// Id of a detail just replaced by an edit. The delete event for the old object is matched
		/// against it, so a replace is not queued as a deletion.
		/// </summary>
		Guid deleted_object_id = Guid.Empty;

		/// <summary>
		/// Per-document snapshot of cache and settings keyed by RuntimeSerialNumber. It is written
		/// when a document stops being current and read back in RhinoDoc_ActiveDocumentChanged.
		/// </summary>
		private readonly Dictionary<uint, DocState> _docStateMap = new();

		/// <summary>
		/// A value type, so entries are replaced whole; a struct read out of the dictionary is a
		/// copy, and editing it would not change the stored entry.
		/// </summary>
		struct DocState
		{
			internal File3dm Cache;
			internal ArchivableDictionary Settings;
		}

		/// <summary>
		/// Work waiting for the idle pass. The event handlers only enqueue; the document changes
		/// themselves happen in ProcessUpdateQueue.
		/// </summary>
		Queue<ObjectQueueAction> sheet_object_update_queue = new();

		/// <summary>
		/// Skips an entry equal, by ObjectQueueAction's equality, to one already waiting, so a
		/// burst of events for one object becomes a single piece of work. The check scans the whole
		/// queue.
		/// </summary>
		internal void EnqueueUnique(object obj, QueueAction action)
		{
			var queue_obj = new ObjectQueueAction(obj, action);

			if (!sheet_object_update_queue.Contains(queue_obj))
				sheet_object_update_queue.Enqueue(queue_obj);
		}

		/// <summary>
		/// Refreshes the panel's filtered list for a document. A null document or a missing panel
		/// does nothing.
		/// </summary>
		void UpdateUIDataContext(RhinoDoc doc)
		{
			if (doc == null)
				return;

			var panel = Panels.GetPanel<EtoMainPanel>(doc);
			panel?.UpdateFilteredDataSource();
		}
        /// <summary>
        /// Runs when Rhino creates the plug-in. It publishes Instance first so handlers and helpers
        /// can reach it, then sets up logging, fresh settings for the active document and the
        /// document-lifecycle subscriptions.
        /// </summary>
        public ValreLixPlugIn()
        {
            Instance = this;

			InitializeLogger();

            DocumentSettings = new ArchivableDictionary(1, "ValreLixDocumentSettings");
            DocumentSettingsForValidation = new ArchivableDictionary();
            Document = RhinoDoc.ActiveDoc;

			RhinoDoc.NewDocument += RhinoDoc_NewDocument;
			RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
			RhinoDoc.EndOpenDocumentInitialViewUpdate += RhinoDoc_EndOpenDocumentInitialViewUpdate;
			RhinoDoc.EndSaveDocument += RhinoDoc_EndSaveDocument;
			RhinoDoc.ActiveDocumentChanged += RhinoDoc_ActiveDocumentChanged;

			Settings.ApplyDefaultSettings(Document.GetMeasurementSystem(), false);

		}

		/// <summary>
		/// A new document starts with no template. The outgoing document's state is parked first,
		/// then the fields are reset and the empty state is recorded under the new serial number.
		/// </summary>
		private void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
		{
			if (Document != null)
			{
				_docStateMap[Document.RuntimeSerialNumber] = new DocState { Cache = _template_file_cache, Settings = DocumentSettings };
			}

			Document = e.Document;
			//each document (a new one, or one being opened) is audited once, in its initial view update
			_audit_requested = false;

			// Detaching here stops the idle queue from running until a template is loaded for this
			// document.
			DetachDocumentEventHandlers();
			_template_file_cache = null;

			DocumentSettings = new ArchivableDictionary(1, "ValreLixDocumentSettings");
			_docStateMap[e.Document.RuntimeSerialNumber] = new DocState { Cache = null, Settings = DocumentSettings };
		}

		/// <summary>
		/// Switching documents parks the outgoing state and restores the incoming one. A document
		/// not seen before gets an empty dictionary and no template. Parking is skipped when the
		/// same document is reported again, since the fields already belong to it.
		/// </summary>
		private void RhinoDoc_ActiveDocumentChanged(object sender, DocumentEventArgs e)
		{
			if (e.Document == null) return;

			if (Document != null && Document != e.Document)
				{
					_docStateMap[Document.RuntimeSerialNumber] = new DocState { Cache = _template_file_cache, Settings = DocumentSettings };
				}

			Document = e.Document;

			if (_docStateMap.TryGetValue(e.Document.RuntimeSerialNumber, out var s))
			{
				_template_file_cache = s.Cache;
				DocumentSettings = s.Settings;
			}
			else
			{
				_template_file_cache = null;
				DocumentSettings = new ArchivableDictionary(1, "ValreLixDocumentSettings");
			}
		}

		void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
		{
			// Merges leave the current document alone. A real open parks the previous document's
			// state and makes the opened one current.
			if (e.Merge) return;

			if (Document != null && Document != e.Document)
			{
				_docStateMap[Document.RuntimeSerialNumber] = new DocState { Cache = _template_file_cache, Settings = DocumentSettings };
			}

			Document = e.Document;
		}

		protected override void OnShutdown()
		{
			// Stores the running version so LoadTime can tell on the next start whether the
			// plug-in changed.
			Settings.SetLastUsedPluginInformationalVersion(AssemblyInformationalVersion);

			base.OnShutdown();
		}

		void RhinoDoc_EndSaveDocument(object sender, DocumentSaveEventArgs e)
		{
			// Only a full save with IgnoreAudit set raises _audit_requested; saves of selected
			// objects leave it alone.
			if (e.ExportSelected == false && IgnoreAudit)
			{
				_audit_requested = true;
				return;
			}
		}

		bool _audit_requested = false;


		/// <summary>
		/// Runs the open audit for a document. It exits early when audits are ignored, when one is
		/// already requested, for reference files, and for merges of a different file. The merge
		/// check compares the merged file name with the current path and treats any exception as a
		/// reason to stop.
		/// </summary>
		void RhinoDoc_EndOpenDocumentInitialViewUpdate(object sender, DocumentOpenEventArgs e)
		{
			if (IgnoreAudit)
			{
				_audit_requested = false;
				return;
			}

			if (_audit_requested)
			{
				return;
			}

			if (e.Reference)
			{
				return;
			}

			if (e.Merge)
			{
				try
				{
					if (e.FileName != Document.Path)
						return;
				}
				catch
				{
					//evidently we failed to get the name as we are merging a background view of a different file in, so don't proceed
					return;
				}
			}

			// Marked before the work so the same document is not audited again until RhinoApp_Idle
			// or a new document clears the flag.
			_audit_requested = true;

			#region Detail View Lockdown

			// Locks the projection of every unlocked detail. Already-locked details are left
			// alone, so they get no extra commits.
			if (Settings.GetLockDetailViewsOnOpen())
			{
				foreach (var page in e.Document.Views.GetPageViews())
				{
					foreach (var detail in page.GetDetailViews())
					{
						if (!detail.DetailGeometry.IsProjectionLocked)
						{
							detail.DetailGeometry.IsProjectionLocked = true;
							detail.CommitChanges();
							detail.CommitViewportChanges();
						}
					}
				}
			}

			#endregion

			#region Layer Initialization and Audit
			// Warns once for each required template layer whose stored id is empty.
			if (TemplateIsAttached)
			{
				if (Instance.DocumentSettings.GetDetailLayerId() == Guid.Empty)
				{
					MessageBox.Show($"{Strings.RequiredTemplateLayerNotFound} = Detail Layer", Strings.TemplateAuditError, MessageBoxType.Warning);
				}

				if (Instance.DocumentSettings.GetTitleblockLayerId() == Guid.Empty)
				{
					MessageBox.Show($"{Strings.RequiredTemplateLayerNotFound} = Title BLock Layer", Strings.TemplateAuditError, MessageBoxType.Warning);
				}
			}
			#endregion

			#region Other TELSAZO Assets Initialization and Audit

			// Removing before adding stops repeated opens from stacking further subscriptions of
			// these two table handlers.
			RhinoDoc.InstanceDefinitionTableEvent -= RhinoDoc_InstanceDefinitionTableEvent;
			RhinoDoc.InstanceDefinitionTableEvent += RhinoDoc_InstanceDefinitionTableEvent;
			RhinoDoc.LayerTableEvent -= RhinoDoc_LayerTableEvent;
			RhinoDoc.LayerTableEvent += RhinoDoc_LayerTableEvent;


			// Queue processing is wired up here only when a template is already cached for this
			// document.
			if (InitialisedForValreLix)
			{
				AttachDocumentEventHandlers();
			}

			#endregion
		}

		public static ValreLixPlugIn Instance
		{
			get;
			private set;
		}

		protected override LoadReturnCode OnLoad(ref string errorMessage)
		{
			// Apply language from user settings
			Language.LanguageManager.Apply(Settings.GetLanguageOverride());
			// Every Eto Label created from now on gets left alignment through the default style.
			Eto.Style.Add<Eto.Forms.Label>(null, label =>
			{
				label.TextAlignment = TextAlignment.Left;
			});


			#region Document Event Subscription
			RhinoDoc.CloseDocument += RhinoDoc_CloseDocument;
			RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
			#endregion

			// Seeds the categories only when the key is absent, so the user's later edits survive
			// reloads.
			if (!Settings.Keys.Contains(SettingKeys.SHEET_CATEGORY_KEY))
			{
				Settings.SetDefault(SettingKeys.SHEET_CATEGORY_KEY, SettingDefaults.DRAWING_CATEGORIES);
				Settings.SetStringDictionary(SettingKeys.SHEET_CATEGORY_KEY, SettingDefaults.DRAWING_CATEGORIES);
			}

			#region Open panels
			// Opening the panel waits for the first idle tick, and OnIdlePanelCheck removes itself
			// so it runs only once.
			RhinoApp.Idle += OnIdlePanelCheck;

			Type panelType = typeof(EtoMainPanel);

			Panels.RegisterPanel(this, panelType, TELSAZO.Pack.Properties.Settings.Default.InformalApplicationName, typeof(ValreLixPlugIn).Assembly, "TELSAZO.Pack.Resources.appicon.ico", PanelType.System);
			#endregion

			return base.OnLoad(ref errorMessage);
		}

		private void OnIdlePanelCheck(object sender, EventArgs e)
		{
			RhinoApp.Idle -= OnIdlePanelCheck;

			var PANEL_ID = typeof(EtoMainPanel).GUID;

			if (!Rhino.UI.Panels.IsPanelVisible(PANEL_ID))
			{
				Rhino.UI.Panels.OpenPanel(PANEL_ID);
			}
		}

		/// <summary>
		/// Detaching first means repeated calls, such as the one on every TemplateFileCache read,
		/// do not grow the number of subscriptions.
		/// </summary>
		private void AttachDocumentEventHandlers()
		{
			DetachDocumentEventHandlers();

			RhinoApp.Idle += RhinoApp_Idle;
			RhinoDoc.ModifyObjectAttributes += RhinoDoc_ModifyObjectAttributes;
			RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
			RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
			RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
			RhinoDoc.InstanceDefinitionTableEvent += RhinoDoc_InstanceDefinitionTableEvent;
			RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;

			RhinoView.Create += RhinoPageView_Create;
			RhinoView.Destroy += RhinoPageView_Destroy;
			RhinoView.Rename += RhinoPageView_Rename;
		}

		/// <summary>
		/// Removes the idle handler along with the object and view handlers that feed the queue,
		/// which stops queue processing.
		/// </summary>
		private void DetachDocumentEventHandlers()
		{
			RhinoApp.Idle -= RhinoApp_Idle;
			RhinoDoc.ModifyObjectAttributes -= RhinoDoc_ModifyObjectAttributes;
			RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
			RhinoDoc.AddRhinoObject -= RhinoDoc_AddRhinoObject;
			RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
			RhinoDoc.InstanceDefinitionTableEvent -= RhinoDoc_InstanceDefinitionTableEvent;
			RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;

			RhinoView.Create -= RhinoPageView_Create;
			RhinoView.Destroy -= RhinoPageView_Destroy;
			RhinoView.Rename -= RhinoPageView_Rename;
		}

		/// <summary>
		/// With purge prevention on and a template loaded, a deleted layer whose id matches a
		/// template layer id stored in the settings is undeleted and reported. Each id is compared
		/// only when its key exists, so unset ids are not compared.
		/// </summary>
		void RhinoDoc_LayerTableEvent(object sender, LayerTableEventArgs e)
		{
			if (e.EventType == LayerTableEventType.Deleted)
			{
				if (!Settings.GetPreventTemplateInstanceDefinitionPurge())
					return;

				if (InitialisedForValreLix)
				{
					//Just so as we don't undelete template layers into an existing doc, only to see them get purged by the system because they aren't uses
					if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_DETAIL_LAYER_ID_KEY) && DocumentSettings.GetDetailLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_KEYPLAN_LABEL_LAYER_ID_KEY) && DocumentSettings.GetKeyplanLabelLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_KEYPLAN_MATCHLINE_LAYER_ID_KEY) && DocumentSettings.GetKeyplanMatchlineLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_KEYPLAN_OUTLINE_LAYER_ID_KEY) && DocumentSettings.GetKeyplanOutlineLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_TITLE_BLOCK_LAYER_ID_KEY) && DocumentSettings.GetTitleblockLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_TOC_TEXT_LAYER_ID_KEY) && DocumentSettings.GetTOCTextLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_TOC_BORDER_LAYER_ID_KEY) && DocumentSettings.GetTOCBorderLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TEMPLATE_TOC_UNDERLINE_LAYER_ID_KEY) && DocumentSettings.GetTOCUnderlineLayerId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
					else if (DocumentSettings.ContainsKey(SettingKeys.TITLE_BLOCK_LAYER_NAME_KEY) && DocumentSettings.GetTitleblockArchiveInstanceDefinitionId() == e.NewState.Id)
					{
						Document.Layers.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateLayerPurge);
					}
				}


			}
		}

		/// <summary>
		/// Writes file logs under the local application data folder. The logger passes Debug and
		/// above, but the file sink keeps only Information and above. It rolls daily, keeps seven
		/// files, and caps each file at 1,073,741,824 bytes (1 GiB).
		/// </summary>
		private static void InitializeLogger()
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
									"TorvaRel", "logs", "log-telsazo-pack-plugin.log");

			Log.Logger = new LoggerConfiguration()
							   .MinimumLevel.Debug()
							   .WriteTo.File(
								   path: path,
								   outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
								   restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information,
								   fileSizeLimitBytes: 1073741824,
								   rollingInterval: RollingInterval.Day,
								 retainedFileCountLimit: 7
							   )

							   .CreateLogger();

			Log.Information("Logger initialized for TELSAZO.Pack.PlugIn");

		}
	

		/// <summary>
		/// Undeletes a deleted block that carries a template category, provided purge prevention is
		/// on, a template is loaded and ReplacingTemplateBlocks is false. That last flag lets the
		/// plug-in's own block replacement delete them.
		/// </summary>
		private void RhinoDoc_InstanceDefinitionTableEvent(object sender, InstanceDefinitionTableEventArgs e)
		{
			if (e.EventType == InstanceDefinitionTableEventType.Deleted)
			{
				if (!Settings.GetPreventTemplateInstanceDefinitionPurge() || ReplacingTemplateBlocks)
					return;

				if (InitialisedForValreLix)
				{
					//Just so as we don't undelete template blocks into an existing doc, only to see them get purged by the system because they aren't uses
					if (e.NewState.GetTemplateObjectCategory() != TemplateObjectCategory.Undefined)
					{
						Document.InstanceDefinitions.Undelete(e.NewState.Index);
						RhinoApp.WriteLine(Strings.PreventedTemplateBlockPurge);
					}
				}
			}
		}

		private void RhinoPageView_Rename(object sender, Rhino.Display.ViewEventArgs e)
		{
			if (!InitialisedForValreLix) return;
			if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid) return;

			// Matches RhinoPageView exactly. A renamed page queues updates for itself and for each
			// of its details.
			if (e.View.GetType() == typeof(RhinoPageView))
			{
				//renaming a page view or detail view invalidates the title block, and, requires us to update the drawing index if a title is visible

				var page = (RhinoPageView)e.View;
				EnqueueUnique(page, QueueAction.Update);
				foreach (var detail in page.GetDetailViews())
					EnqueueUnique(detail, QueueAction.Update);

			}
		}

		private void RhinoPageView_Destroy(object sender, Rhino.Display.ViewEventArgs e)
		{
			if (!InitialisedForValreLix) return;
			if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid) return;

			// Closing a page queues a whole-document UpdatePack, keyed on the document because the
			// page is going away.
			if (e.View.GetType() == typeof(RhinoPageView))
			{
				//destroying a page view requires us to update the index in case this page included the drawing index

				EnqueueUnique(e.View.Document, QueueAction.UpdatePack);
			}
		}

		private void RhinoPageView_Create(object sender, Rhino.Display.ViewEventArgs e)
		{
			//only look at layouts, never model views 

			if (e.View.Document.IsOpening) return;
			if (e.View.GetType() != typeof(RhinoPageView)) return;
			if (!InitialisedForValreLix) return;
			if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid) return;

			EnqueueUnique(e.View, QueueAction.Add);
		}

		/// <summary>
		/// Clears a pending audit flag on an idle tick when audits are not ignored. It then drains
		/// the queue only when a template is loaded, work is waiting and the license is valid;
		/// otherwise entries stay queued for a later tick.
		/// </summary>
		private void RhinoApp_Idle(object sender, EventArgs e)
		{
			if (_audit_requested && !IgnoreAudit)
			{
				_audit_requested = false;
			}

			if (!InitialisedForValreLix) return;

			if (sheet_object_update_queue.Count() == 0) return;
			if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid) return;

			ProcessUpdateQueue();
		}

		/// <summary>The idle pass's work behind its checks: drains the update queue, then refreshes the panel.</summary>
		internal void ProcessUpdateQueue()
		{
			// Redraws are suspended while the queue drains and switched back on at the end of the
			// pass.
			RhinoDoc.ActiveDoc.Views.RedrawEnabled = false;
			GeometryModifiedThisIdlePass = false;

			// The count is checked on every turn, so entries added during the pass are handled in
			// the same call. Example: Add page queues Update page, which queues UpdateTOC, and all
			// three run in one call.
			while (sheet_object_update_queue.Count() > 0)
			{
				var obj = sheet_object_update_queue.Dequeue();

				RhinoDoc document = null;
				switch (obj.Action)
				{
					case QueueAction.Replace:
						switch (obj.Object)
						{
							case DetailViewObject detail:
								break;
							case RhinoPageView page:
								break;
						}
						break;

					case QueueAction.Add:
						switch (obj.Object)
						{
							case DetailViewObject detail:
							{
								//initialize the default label number where possible, otherwise increment
								var label = detail.GetDetailIdentifier();
								var page = detail.Viewport?.ParentView;

								//no parent page, simple increment
								if (page == null)
								{
									label = label.IncrementAlphaNumeric();
								}
								//parent page - find higher label number or if none other than this one, assign 1
								else if (page.GetType() == typeof(RhinoPageView))
								{
									var existing_details = ((RhinoPageView)page).GetDetailViews();

									if (existing_details.Length == 1)
									{
										label = "1";
									}
									else
									{
										foreach (var existing_detail in existing_details)
										{
											if (existing_detail.Id != detail.Id)
											{
												var old_label = existing_detail.GetDetailIdentifier();
												// Longer labels rank higher, and same-length labels
												// are compared as strings, so "10" beats "9".
												// Example: own label "1" with others "2" and "10":
												// "2" replaces "1" by comparison, "10" replaces "2"
												// by length, then "10" is incremented.
												if (old_label.Length > label.Length || old_label.Length == label.Length && old_label.CompareTo(label) == 1)
													label = old_label;
											}
										}

										label = label.IncrementAlphaNumeric();
									}
								}

								detail.SetDetailIdentifier(label);
								detail.UpdateLabelInstanceDefinition();

								// A new detail is moved onto the template's detail layer when it
								// is not already there.
								var detail_layer = detail.Document.GetDetailLayer();
								if (detail.Attributes.LayerIndex != detail_layer.Index)
								{
									detail.Attributes.LayerIndex = detail_layer.Index;
									detail.CommitChanges();
								}
								break;
							}
							case RhinoPageView view:
							{
								// The main viewport's user string names the page this one was
								// copied from, if any. A copy is set up from its source; a fresh
								// page gets a title block instance.
								document = view.Document;
								var previous_active_view = document.Views.ActiveView;

								//capture an existing tb
								InstanceDefinition title_block_definition = null;
								RhinoPageView source_page = null;
								if (Guid.TryParse(view.MainViewport.GetUserString(ObjectStringKeys.ASSOCIATED_LAYOUT_ID), out var previous_view_id))
								{
									var previous_view = document.Views.Find(previous_view_id);
									if (previous_view != null && previous_view.GetType() == typeof(RhinoPageView))
										source_page = (RhinoPageView)previous_view;
								}

								//duplicate page and replace title block id in user data
								if (source_page != null)
								{

									// The copy takes the source's page data, with the title block
									// definition id cleared so it is not linked to the source's
									// definition, plus the default stamp.
									var source_data = source_page.GetPageViewUserData().Clone();
									source_data.SetAssociatedInstanceDefinitionId(Guid.Empty);
									var default_stamp_id = Instance.DocumentSettings.GetDefaultStampInstanceDefinitionId();
									source_data.SetStampArchiveInstanceDefinitionId(default_stamp_id);
									view.SetPageViewUserData(source_data);

									// Name and number follow on from the source; for example,
									// source page number 3 gives 4.
									view.PageName = source_page.PageName.IncrementAlphaNumeric();
									view.PageNumber = source_page.PageNumber + 1;

									title_block_definition = view.GetTitleBlockInstanceDefinition();

									//we need to clean up foreign instances that were present on the child page view;
									foreach (var child_instance_object in view.FindAllForeignTitleBlockObjectInstances())
									{
										view.Document.Objects.ReplaceInstanceObject(child_instance_object.Id, title_block_definition.Index);
									}

									//clean up orphaned labels - if the label is for a detail other than the one on the current viewport, replace it with the version that it is referring to, and alter the user string to reference the correct detial
									foreach (var orphaned_label_instance_object in view.FindAllForeignLabelObjectInstances())
									{
										//replace label instance object geometry to match the detail object replaced via duplication action
										var previous_detail = orphaned_label_instance_object.GetAssociatedDetailViewObject();
										if (previous_detail != null && previous_detail.Attributes.ViewportId != view.ActiveViewportID)
										{
											foreach (var relevant_detail in view.GetDetailViews())
											{
												var relevant_instance_definition = relevant_detail.GetLabelInstanceDefinition();
												var relevant_instance_idx = relevant_instance_definition.Index;

												if (relevant_detail.GetDetailPreviousId() ==
													previous_detail.Id)
												{
													view.Document.Objects.ReplaceInstanceObject(
														orphaned_label_instance_object.Id, relevant_instance_idx);
													orphaned_label_instance_object.UserDictionary
														.SetAssociatedDetailViewObjectId(relevant_detail.Id);
													relevant_detail.SetDetailCurrentId(relevant_detail.Id);
												}
											}
										}
									}
								}
								else
								{
									// A fresh page gets one title block instance on the title
									// block layer, placed in its viewport with the identity
									// transform, plus the default stamp. The page is made active
									// while adding, and the earlier active view is restored below.
									title_block_definition = view.GetTitleBlockInstanceDefinition();
									var instance_attr = view.Document.CreateDefaultAttributes();
									instance_attr.ViewportId = view.ActiveViewportID;
									instance_attr.LayerIndex = view.Document.Layers.GetTitleBlockLayer().Index;
									var page_view_data = view.GetPageViewUserData();
									page_view_data.SetStampArchiveInstanceDefinitionId(Instance.DocumentSettings.GetDefaultStampInstanceDefinitionId());
									view.SetPageViewUserData(page_view_data);
									view.Document.Views.ActiveView = view;
									view.Document.Objects.AddInstanceObject(title_block_definition.Index, Transform.Identity, instance_attr);
								}

								//remember this page so that duplicates of it can be traced back
								view.MainViewport.SetUserString(ObjectStringKeys.ASSOCIATED_LAYOUT_ID, view.MainViewport.Id.ToString());
								EnqueueUnique(view, QueueAction.Update);

								if (view.Document.Views.ActiveView != previous_active_view)
									view.Document.Views.ActiveView = previous_active_view;

								break;
							}
						}

						break;

							// An Update of a detail rebuilds its label. An Update of a page
							// rebuilds its title block, flags a panel refresh and queues one TOC
							// rebuild.
							case QueueAction.Update:
							{
								switch (obj.Object)
								{
									case DetailViewObject detail:
									detail.UpdateLabelInstanceDefinition();
									break;

									case RhinoPageView page:
									page.UpdateTitleBlockInstanceDefinition();
									ui_refresh_required = true;
									EnqueueUnique(null, QueueAction.UpdateTOC);
									break;
								}
								break;
							}

							// Rebuilds every title block and label in the document resolved from
							// the entry's object. An object of another type leaves the document
							// null, and only a panel refresh happens.
							case QueueAction.UpdatePack:
							{
								document = null;

								switch (obj.Object)
								{
									case RhinoDoc doc:
									document = doc;
									break;

									case RhinoPageView page:
									document = page.Document;
									break;

									case DetailViewObject detail:
									document = detail.Document;
									break;
								}

								//we don't have enough information to identify the respective document
								if (document == null)
								{
									ui_refresh_required = true;
									break;
								}

								foreach (var page in document.Views.GetPageViews())
								{
									page.UpdateTitleBlockInstanceDefinition();

									foreach (var detail in page.GetDetailViews())
										detail.UpdateLabelInstanceDefinition();
								}

								EnqueueUnique(null, QueueAction.UpdateTOC);
								ui_refresh_required = true;
								break;
							}

									// A disposed detail only needs a panel refresh, and a detail
									// with no parent view needs nothing. Otherwise its page's
									// title block is rebuilt, and the TOC is queued only when that
									// page prints. A deleted page queues the TOC under the same
									// print condition.
									case QueueAction.Delete:
									{
										switch (obj.Object)
										{
											case DetailViewObject detail:
											if (detail.Disposed)
											{
												//we can't capture the page here because it's already been destroyed by rhino since it's a child user data item
												ui_refresh_required = true;
												break;
											}

											if (detail.Viewport.ParentView == null)
											{
												//viewport was removed, cannot check for title block
												break;
											}
											else
											{
												var page = (RhinoPageView)detail.Viewport.ParentView;
												page.UpdateTitleBlockInstanceDefinition();

												if (!page.GetPrint())
													break;

												EnqueueUnique(null, QueueAction.UpdateTOC);
											}


											break;

											case RhinoPageView page:
											if (page.GetPrint())
											{
												EnqueueUnique(null, QueueAction.UpdateTOC);
											}


											break;
										}
										break;
									}

									// Regenerates every generated TOC in the plug-in's current
									// Document, not the document of the entry, using the stored
									// drawing identification mode.
									case QueueAction.UpdateTOC:
									{
										//Page Identification and Title Block number/total pages update
										if (Document != null)
										{
											foreach (var toc in Document.InstanceDefinitions.GetAllGeneratedTOCs())
											{
												InstanceDefinitionTOC.ReplaceGeometryTOC(toc, Document, Instance.DocumentSettings.GetDrawingIdentificationMode());
											}
										}
										break;
									}
							}

			}

			// The panel refresh runs once per pass after all entries, however many entries asked
			// for it.
			if (ui_refresh_required)
			{
				UpdateUIDataContext(Document);
				ui_refresh_required = false;
			}

			RhinoDoc.ActiveDoc.Views.RedrawEnabled = true;
			if (GeometryModifiedThisIdlePass)
				RhinoDoc.ActiveDoc.Views.Redraw();
		}

		/// <summary>
		/// Detects copied details by the current id stored in their user data: a copy inherits its
		/// source's value, which differs from its own Id. The stored value becomes the previous id
		/// and the current id becomes the new Id. The detail is then queued for Add and its page
		/// for Update. Example: source A stores current=A; its copy B reads A and stores
		/// previous=A, current=B.
		/// </summary>
		private void RhinoDoc_AddRhinoObject(object sender, RhinoObjectEventArgs e)
		{
			//This occurs for 4 reasons
			//1. copy operation / cut+paste
			//		source obj not in queue - needs 
			//2. copy operation on a detail view or title block
			//		source obj in queue - needs purge
			//3. Redo (3 a/b/c)
			//4. restore priveously undeleted template container object or label (3 a/b)

			if (!InitialisedForValreLix) return;

			if (e.TheObject.ObjectType == ObjectType.Detail)
			{
				var detail = (DetailViewObject)e.TheObject;

				//if the detail previous id doesn't match, this detail is a duplicate
				var detail_current_id = detail.GetDetailCurrentId();
				detail.SetDetailPreviousId(detail_current_id);

				if (detail_current_id != detail.Id)
				{
					detail.SetDetailCurrentId(detail.Id);

					EnqueueUnique(detail, QueueAction.Add);

					if (detail.Viewport.ParentView != null)
					{
						EnqueueUnique(detail.Viewport.ParentView, QueueAction.Update);
					}
				}
			}
		}

		/// <summary>
		/// Edits outside undo and redo record the old id for the delete event that follows. They
		/// queue updates for the detail and its page only when the page, scale, projection type or
		/// name changed.
		/// </summary>
		private void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
		{
			if (!InitialisedForValreLix) return;

			if (e.OldRhinoObject.ObjectType == ObjectType.Detail)
			{
				if (e.NewRhinoObject.ObjectType != ObjectType.Detail)
					return;

				var old_detail = (DetailViewObject)e.OldRhinoObject;
				var new_detail = (DetailViewObject)e.NewRhinoObject;


				if (!e.Document.UndoActive && !e.Document.RedoActive)
				{
					deleted_object_id = old_detail.Id;

					if (old_detail.Viewport.ParentView != new_detail.Viewport.ParentView ||
						old_detail.DetailGeometry.PageToModelRatio != new_detail.DetailGeometry.PageToModelRatio ||
						old_detail.DetailGeometry.IsParallelProjection != new_detail.DetailGeometry.IsParallelProjection ||
						old_detail.Name != new_detail.Name)
					{
						EnqueueUnique(new_detail, QueueAction.Update);
						EnqueueUnique(new_detail.Viewport.ParentView, QueueAction.Update);
				}
				}
			}
		}

		/// <summary>
		/// A delete matching the id recorded by a replace is ignored. Other details on a page are
		/// queued as Delete directly, without the duplicate check. The marker is cleared at the end
		/// in every case, so it only covers the next delete event.
		/// </summary>
		void RhinoDoc_DeleteRhinoObject(object sender, RhinoObjectEventArgs e)
		{
			if (!InitialisedForValreLix) return;
			if (!TELSAZO.Pack.Licensing.LicenseSpringLicensing.IsValid) return;

			if (e.TheObject.ObjectType == ObjectType.Detail)
			{
				var detail = (DetailViewObject)e.TheObject;

				//a replace event has just removed this detail, so it is not a real deletion
				if (deleted_object_id == detail.Id)
				{
					deleted_object_id = Guid.Empty;
				}
				//we select the delete action and enqueue it for idle
				else if (detail.Viewport.ParentView != null)
				{
					sheet_object_update_queue.Enqueue(new ObjectQueueAction(detail, QueueAction.Delete));
					deleted_object_id = Guid.Empty;
				}
			}

			deleted_object_id = Guid.Empty;
		}

		/// <summary>
		/// Detail attribute changes that alter template source, scale handling, detail type,
		/// identifier, name or viewport queue updates for the detail and its page. Such changes are
		/// ignored while the other plug-in is exporting.
		/// </summary>
		private void RhinoDoc_ModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
		{
			if (!InitialisedForValreLix)
				return;

			if (e.RhinoObject.ObjectType == ObjectType.Detail && !DOCOpaletteIsProcessing)
			{
				var old = e.OldAttributes.UserDictionary;
				var @new = e.NewAttributes.UserDictionary;

				if (old.GetSourceTemplateInstanceDefinitionId() != @new.GetSourceTemplateInstanceDefinitionId() ||
					old.GetIgnoreScale() != @new.GetIgnoreScale() ||
					old.GetDetailType() != @new.GetDetailType() ||
					old.GetDetailIdentifier() != @new.GetDetailIdentifier() ||
					e.OldAttributes.Name != e.NewAttributes.Name ||
					e.OldAttributes.ViewportId != e.NewAttributes.ViewportId)
				{
					EnqueueUnique(e.RhinoObject, QueueAction.Update);
					EnqueueUnique(((DetailViewObject)e.RhinoObject).Viewport.ParentView, QueueAction.Update);
				}




			}
		}

		protected override void OptionsDialogPages(List<OptionsDialogPage> pages)
		{
			#region Plugin Options
			var plugin_options = new EtoPlugInOptions();
			pages.Add(plugin_options);
			#endregion

		}

		protected override void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages)
		{
			#region Document Options
			var document_properties = new EtoDocumentProperties();
			pages.Add(document_properties);
			#endregion

			base.DocumentPropertiesDialogPages(doc, pages);
		}

		protected override void ObjectPropertiesPages(ObjectPropertiesPageCollection collection)
		{
			#region Object Options
			var object_page = new EtoObjectPropertiesPage();
			collection.Add(object_page);
			#endregion

			base.ObjectPropertiesPages(collection);
		}

		/// <summary>
		/// Disposes the closed document's stored template and forgets its state. If that document
		/// was current, the live fields are emptied as well.
		/// </summary>
		private void RhinoDoc_CloseDocument(object sender, DocumentEventArgs e)
		{
			if (_docStateMap.TryGetValue(e.Document.RuntimeSerialNumber, out var state))
			{
				state.Cache?.Dispose();
				_docStateMap.Remove(e.Document.RuntimeSerialNumber);
			}

			if (Document == e.Document)
			{
				DocumentSettings.Clear();
				Document = null;
				_template_file_cache = null;
			}
		}

		/// <summary>
		/// Stamps the running version into the settings before deciding, then writes plug-in data
		/// only for full saves, not geometry-only or selected-object writes.
		/// </summary>
		protected override bool ShouldCallWriteDocument(FileWriteOptions options)
		{
			DocumentSettings.SetLastUsedPlugInVersion();

			//empirical tests show we don't need to preserve this on copy paste, because the template is a GLOBAL document property
			return !options.WriteGeometryOnly && !options.WriteSelectedObjectsOnly;
		}

		/// <summary>
		/// Writes the chunk version, then the settings dictionary, then the template as a byte
		/// array, which is empty when no template is loaded. Serialized bytes are reused while the
		/// same template object stays cached, so repeated saves skip ToByteArray.
		/// </summary>
		protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
		{
			archive.Write3dmChunkVersion(USER_DATA_VERSION_MAJOR, USER_DATA_VERSION_MINOR);

			archive.WriteDictionary(DocumentSettings);

			if (_template_file_cache == null)
			{
				archive.WriteByteArray(new byte[0]);
				_template_file_cache_bytes_source = null;
				_template_file_cache_bytes = null;
			}
			else
			{
				if (_template_file_cache_bytes_source != _template_file_cache || _template_file_cache_bytes == null)
				{
					_template_file_cache_bytes_source = _template_file_cache;
					_template_file_cache_bytes = _template_file_cache.ToByteArray();
				}

				archive.WriteByteArray(_template_file_cache_bytes);
			}
		}

		/// <summary>
		/// Skips imports and reads only data stamped with exactly the current version. Stored
		/// settings replace the live ones only when non-empty. If reading or parsing the template
		/// bytes throws, _template_file_cache keeps its previous value. The result is recorded for
		/// this document in the map.
		/// </summary>
		protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
		{
			if (options.ImportMode)
				return;

			archive.Read3dmChunkVersion(out int major_version, out int minor_version);
			if (major_version == USER_DATA_VERSION_MAJOR && minor_version == USER_DATA_VERSION_MINOR && !options.ImportMode && !options.ImportReferenceMode)
			{
				var settings = archive.ReadDictionary();

				if (settings != null && settings.Count > 0)
					DocumentSettings = settings;
				
				try
				{
					_template_file_cache = File3dm.FromByteArray(archive.ReadByteArray());
				}
				catch
				{

				}

				_docStateMap[doc.RuntimeSerialNumber] =
					new DocState { Cache = _template_file_cache, Settings = DocumentSettings };
			}
		}

		/// <summary>
		/// Callback for PlugInData.TryRead on the template. It copies the template's default
		/// definition ids, layer ids, schemes and layout options into the live DocumentSettings key
		/// by key, overwriting existing values. Returns false without copying when the chunk
		/// version differs.
		/// </summary>
		bool Read3dmPlugInData(File3dm file, BinaryArchiveReader archive)
		{
			archive.Read3dmChunkVersion(out int major_version, out int minor_version);

			if (major_version == USER_DATA_VERSION_MAJOR && minor_version == USER_DATA_VERSION_MINOR)
			{
				var plugin_data = archive.ReadDictionary();

				DocumentSettings.SetDefaultLabelInstanceDefinitionId(plugin_data.GetDefaultLabelInstanceDefinitionId());
				DocumentSettings.SetDefaultTitleBlockInstanceDefinitionId(
					plugin_data.GetDefaultTitleBlockInstanceDefinitionId());
				DocumentSettings.SetDefaultDetailInstanceDefinitionId(
					plugin_data.GetDefaultDetailInstanceDefinitionId());

				DocumentSettings.SetDocumentationPhases(plugin_data.GetDocumentationPhases());
				DocumentSettings.SetDrawingCategories(plugin_data.GetDrawingCategories());
				DocumentSettings.SetDetailTypes(plugin_data.GetDetailTypes());
				DocumentSettings.SetTitleblockLayerId(plugin_data.GetTitleblockLayerId());
				DocumentSettings.SetDetailLayerId(plugin_data.GetDetailLayerId());
				DocumentSettings.SetKeyplanOutlineLayerId(plugin_data.GetKeyplanOutlineLayerId());
				DocumentSettings.SetKeyplanMatchlineLayerId(plugin_data.GetKeyplanMatchlineLayerId());
				DocumentSettings.SetKeyplanLabelLayerId(plugin_data.GetKeyplanLabelLayerId());
				DocumentSettings.SetTOCTextLayerId(plugin_data.GetTOCTextLayerId());
				DocumentSettings.SetTOCBorderLayerId(plugin_data.GetTOCBorderLayerId());
				DocumentSettings.SetTOCUnderlineLayerId(plugin_data.GetTOCUnderlineLayerId());
				DocumentSettings.SetUnitScheme(plugin_data.GetUnitScheme());
				DocumentSettings.SetInitialLayoutName(plugin_data.GetInitialLayoutName());
				DocumentSettings.SetDefaultRevisionCode(plugin_data.GetDefaultRevisionCode());
				DocumentSettings.SetDefaultStampInstanceDefinitionId(plugin_data.GetDefaultStampInstanceDefinitionId());
				DocumentSettings.SetReportAnnotationStyleId(plugin_data.GetReportAnnotationStyleId());
				DocumentSettings.SetDrawingRegisterComments(plugin_data.GetDrawingRegisterComments());
				DocumentSettings.SetTemplateNumberOfRevisionRowsToTranspose(plugin_data.GetTemplateNumberOfRevisionRowsToTranspose());
				DocumentSettings.SetTemplateCreatedByPluginVersion(plugin_data.GetTemplateCreatedByPluginVersion());
				DocumentSettings.SetTemplateScalebarPlaceholderTextHeightPt(
					plugin_data.GetTemplateScalebarPlaceholderTextHeightPt(true), false);
				DocumentSettings.SetTemplateScalebarPlaceholderBarHeight(
					plugin_data.GetTemplateScalebarPlaceholderBarHeight());
				DocumentSettings.SetTemplateScalebarPlaceholderStyle(plugin_data.GetTemplateScalebarPlaceholderStyle());

				DocumentSettings.SetTemplateLayoutCustom1Show(
					plugin_data.GetTemplateLayoutCustom1Show());
				DocumentSettings.SetTemplateLayoutCustom1Label(plugin_data.GetTemplateLayoutCustom1Label());
				DocumentSettings.SetTemplateLayoutCustom2Show(
					plugin_data.GetTemplateLayoutCustom2Show());
				DocumentSettings.SetTemplateLayoutCustom2Label(plugin_data.GetTemplateLayoutCustom2Label());
				DocumentSettings.SetTemplateLayoutCustom3Show(
					plugin_data.GetTemplateLayoutCustom3Show());
				DocumentSettings.SetTemplateLayoutCustom3Label(plugin_data.GetTemplateLayoutCustom3Label());
				DocumentSettings.SetTemplateProjectCustom1Show(
					plugin_data.GetTemplateProjectCustom1Show());
				DocumentSettings.SetTemplateProjectCustom1Label(plugin_data.GetTemplateProjectCustom1Label());
				DocumentSettings.SetTemplateProjectCustom2Show(
					plugin_data.GetTemplateProjectCustom2Show());
				DocumentSettings.SetTemplateProjectCustom2Label(plugin_data.GetTemplateProjectCustom2Label());
				DocumentSettings.SetTemplateProjectCustom3Show(
					plugin_data.GetTemplateProjectCustom3Show());
				DocumentSettings.SetTemplateProjectCustom3Label(plugin_data.GetTemplateProjectCustom3Label());

				
				return true;

			}

			return false;
		}


		/// <summary>
		/// Performs the same copy into the separate validation dictionary, clearing it first so
		/// nothing from an earlier template survives. It also copies the last-used plug-in version
		/// but not the custom layout and project fields.
		/// </summary>
		internal bool Read3dmPlugInDataForValidation(File3dm file, BinaryArchiveReader archive)
		{
			archive.Read3dmChunkVersion(out int major_version, out int minor_version);

			if (major_version == USER_DATA_VERSION_MAJOR && minor_version == USER_DATA_VERSION_MINOR)
			{
				var plugin_data = archive.ReadDictionary();

				DocumentSettingsForValidation.Clear();

				DocumentSettingsForValidation.SetDefaultLabelInstanceDefinitionId(plugin_data.GetDefaultLabelInstanceDefinitionId());
				DocumentSettingsForValidation.SetDefaultTitleBlockInstanceDefinitionId(plugin_data.GetDefaultTitleBlockInstanceDefinitionId());
				DocumentSettingsForValidation.SetDefaultDetailInstanceDefinitionId(plugin_data.GetDefaultDetailInstanceDefinitionId());

				DocumentSettingsForValidation.SetDocumentationPhases(plugin_data.GetDocumentationPhases());
				DocumentSettingsForValidation.SetDrawingCategories(plugin_data.GetDrawingCategories());
				DocumentSettingsForValidation.SetDetailTypes(plugin_data.GetDetailTypes());
				DocumentSettingsForValidation.SetTitleblockLayerId(plugin_data.GetTitleblockLayerId());
				DocumentSettingsForValidation.SetDetailLayerId(plugin_data.GetDetailLayerId());
				DocumentSettingsForValidation.SetKeyplanOutlineLayerId(plugin_data.GetKeyplanOutlineLayerId());
				DocumentSettingsForValidation.SetKeyplanMatchlineLayerId(plugin_data.GetKeyplanMatchlineLayerId());
				DocumentSettingsForValidation.SetKeyplanLabelLayerId(plugin_data.GetKeyplanLabelLayerId());
				DocumentSettingsForValidation.SetTOCTextLayerId(plugin_data.GetTOCTextLayerId());
				DocumentSettingsForValidation.SetTOCBorderLayerId(plugin_data.GetTOCBorderLayerId());
				DocumentSettingsForValidation.SetTOCUnderlineLayerId(plugin_data.GetTOCUnderlineLayerId());
				DocumentSettingsForValidation.SetUnitScheme(plugin_data.GetUnitScheme());
				DocumentSettingsForValidation.SetInitialLayoutName(plugin_data.GetInitialLayoutName());
				DocumentSettingsForValidation.SetDefaultRevisionCode(plugin_data.GetDefaultRevisionCode());
				DocumentSettingsForValidation.SetDefaultStampInstanceDefinitionId(plugin_data.GetDefaultStampInstanceDefinitionId());
				DocumentSettingsForValidation.SetReportAnnotationStyleId(plugin_data.GetReportAnnotationStyleId());
				DocumentSettingsForValidation.SetDrawingRegisterComments(plugin_data.GetDrawingRegisterComments());
				DocumentSettingsForValidation.SetTemplateNumberOfRevisionRowsToTranspose(plugin_data.GetTemplateNumberOfRevisionRowsToTranspose());
				DocumentSettingsForValidation.SetTemplateCreatedByPluginVersion(plugin_data.GetTemplateCreatedByPluginVersion());

				DocumentSettingsForValidation.SetTemplateScalebarPlaceholderTextHeightPt(plugin_data.GetTemplateScalebarPlaceholderTextHeightPt(true), false);
				DocumentSettingsForValidation.SetTemplateScalebarPlaceholderBarHeight(plugin_data.GetTemplateScalebarPlaceholderBarHeight());
				DocumentSettingsForValidation.SetTemplateScalebarPlaceholderStyle(plugin_data.GetTemplateScalebarPlaceholderStyle());

				DocumentSettingsForValidation.SetLastUsedPlugInVersion(plugin_data.GetLastUsedPlugInVersion());

				return true;
			}

			return false;
		}
	}
}

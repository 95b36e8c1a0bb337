/*
 * Modal dialog that offers the template actions Edit, Reload, Switch and Clear. Each button stores
 * its TemplateFileDialogResult and closes the dialog, so the caller reads the choice from the
 * modal result. Result starts as Cancel, so closing the window any other way also reports Cancel.
 */
using TELSAZO.Pack.Language;
using Eto.Forms;
using System;

namespace TELSAZO.Pack.UI
{
	class EtoProjectTemplateDialog : Dialog<TemplateFileDialogResult>
	{
		Button btnSwitch = new Button { Text = Strings.Switch, Width = 110 };
		Button btnEdit = new Button { Text = Strings.LinkEdit, Width = 110 };
		Button btnReload = new Button { Text = Strings.Reload, Width = 110 };
		Button btnClear = new Button { Text = Strings.Clear, Width = 110 };
		Button btnCancel = new Button { Text = Strings.Cancel, Width = 110 };

		public EtoProjectTemplateDialog()
		{
			Result = TemplateFileDialogResult.Cancel;
			Icon = Resources.ResourceManager.appicon_eto;

			var layout = new DynamicLayout
			{
				Padding = new Eto.Drawing.Padding(20),
				Width = 550,
				Spacing = new Eto.Drawing.Size(10, 10),
				Height = 125
			};

            Title = Strings.TemplateActions;

			layout.BeginVertical();

			layout.AddSeparateRow(
				new Control
				[]
				{
					new Label
					{
						Text = Strings.ProjectTemplateDialogTip,
					},
				}
			);

			layout.EndBeginVertical();

			layout.BeginVertical();

			// The null entries are spacers that spread the four action buttons evenly across the
			// row.
			layout.AddSeparateRow(
				new Control
				[]
				{
                    btnEdit, null,
					btnReload, null,
					btnSwitch, null,
					btnClear,
				}
			);

			layout.EndBeginVertical();

			Content = layout;

			// Pressing Escape triggers btnCancel's click, which sets Cancel and closes. The button
			// itself is not placed in the layout.
			AbortButton = btnCancel;

            // attach button events
			btnSwitch.Click += BtnSwitch_Click;
			btnEdit.Click += BtnLinkEdit_Click;
			btnClear.Click += BtnClear_Click;
			btnCancel.Click += BtnCancel_Click;
			btnReload.Click += BtnReload_Click;
		}

		private void BtnReload_Click(object sender, EventArgs e)
		{
			Result = TemplateFileDialogResult.Reload;
			Close();
		}

		private void BtnClear_Click(object sender, EventArgs e)
		{
			Result = TemplateFileDialogResult.Clear;
			Close();
		}

		private void BtnLinkEdit_Click(object sender, EventArgs e)
		{
			Result = TemplateFileDialogResult.Edit;
			Close();
		}

		private void BtnSwitch_Click(object sender, EventArgs e)
		{
			Result = TemplateFileDialogResult.Switch;
			Close();
		}

		private void BtnCancel_Click(object sender, EventArgs e)
		{
			Result = TemplateFileDialogResult.Cancel;
			Close();
		}
	}
}

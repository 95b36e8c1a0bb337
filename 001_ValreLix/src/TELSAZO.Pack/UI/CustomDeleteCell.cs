using Eto.Forms;
using System;
namespace TELSAZO.Pack.UI
{
    //how to define a custom cell.
    class CustomDeleteCell : CustomCell
    {
        IndirectBinding<bool> enabled_binding;
        IndirectBinding<Eto.Drawing.Color> background_binding;
        int width;
        Command cmd;
        public CustomDeleteCell(IndirectBinding<bool> enabled_binding, IndirectBinding<Eto.Drawing.Color> background_binding, int width, Command cmd)
        {
            this.enabled_binding = enabled_binding;
            this.background_binding = background_binding;
            this.width = width;
            this.cmd= cmd;
        }
        /// <summary>
        /// The enabled binding drives Visible, so rows whose binding is false show no delete link
        /// at all.
        /// </summary>
        protected override Control OnCreateCell(CellEventArgs args)
        {
        var control = new LinkButton
            {
                Text = Language.Strings.Delete.ToLower()
            };
            control.BindDataContext(c => c.Visible, enabled_binding);
            control.BindDataContext(c => c.BackgroundColor, background_binding);
            control.Command = cmd;
            
            return control;
        }

        protected override void OnConfigureCell(CellEventArgs args, Control control)
        {
            // This runs each time the control is bound to a row. Rebuilding the command captures
            // the current row's args.
            var deleteButton = (LinkButton)control;
            //The shared command is handed the row of this button when the button is clicked; otherwise it wouldn’t be passed to the command.
            deleteButton.Command = new Command((sender, e) => { cmd.CommandParameter = args; cmd.Execute(); });
            
            base.OnConfigureCell(args, control);
        }
    }
}

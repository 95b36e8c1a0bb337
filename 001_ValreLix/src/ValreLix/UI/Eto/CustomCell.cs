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
            var deleteButton = (LinkButton)control;
            //I had to set the CommandParameter of the delete button to the row that would be removed on button click.
            //Otherwise it wouldn’t be passed to the command. 
            //Maybe there’s another way to handle that. For now it works.
            cmd.CommandParameter = args;
            
            base.OnConfigureCell(args, control);
        }
    }
}

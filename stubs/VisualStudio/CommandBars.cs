// Stand-in for Visual Studio (see StandIn.cs): the command bars, each a 1-based list of
// controls.
using System.Linq;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStandIn
{
    public class CommandBarsModel
    {
        public readonly System.Collections.Generic.List<CommandBarModel> Bars = new System.Collections.Generic.List<CommandBarModel>();

        public CommandBar this[object name]
        {
            get { return Bars.First(b => b.Name == (string)name).Object; }
        }

        public CommandBarModel Add(string name)
        {
            CommandBarModel bar = new CommandBarModel(name);
            Bars.Add(bar);
            return bar;
        }
    }

    public class CommandBarModel
    {
        public readonly CommandBar Object;
        public readonly ControlsModel ControlsModel = new ControlsModel();

        public CommandBarModel(string name)
        {
            Name = name;
            Object = StandIn.Create<CommandBar>(this);
        }

        public string Name { get; private set; }

        public CommandBarControls Controls { get { return StandIn.Create<CommandBarControls>(ControlsModel); } }

        /// <summary>
        /// Adds a control at the end; a separator stands before it when beginGroup is set.
        /// </summary>
        public CommandBarControlModel Add(string caption, bool beginGroup = false)
        {
            CommandBarControlModel control = new CommandBarControlModel(this, caption) { BeginGroup = beginGroup };
            ControlsModel.Items.Add(control.Object);
            return control;
        }

        public string[] Captions()
        {
            return ControlsModel.Items.Select(c => c.Caption).ToArray();
        }
    }

    public class ControlsModel : Collection<CommandBarControl>
    {
        public CommandBarControl this[object index]
        {
            get { return Item(index); }
        }

        protected override string NameOf(CommandBarControl item)
        {
            return item.Caption;
        }
    }

    public class CommandBarControlModel
    {
        private CommandBarModel bar;
        public readonly CommandBarControl Object;

        public CommandBarControlModel(CommandBarModel bar, string caption)
        {
            this.bar = bar;
            Caption = caption;
            Object = StandIn.Create<CommandBarControl>(this);
        }

        public string Caption { get; set; }

        public bool BeginGroup { get; set; }

        public int Index { get { return bar.ControlsModel.Items.IndexOf(Object) + 1; } }

        /// <summary>
        /// Moves the control to the given bar, where it ends up at position before.
        /// </summary>
        public CommandBarControl Move(object Bar, object Before)
        {
            bar.ControlsModel.Items.Remove(Object);
            bar = StandIn.ModelOf<CommandBarModel>(Bar);
            // Before must be a boxed int here; Office's CommandBarControl.Move also takes it
            // omitted and then puts the control last, while this cast throws.
            bar.ControlsModel.Items.Insert((int)Before - 1, Object);
            return Object;
        }
    }
}

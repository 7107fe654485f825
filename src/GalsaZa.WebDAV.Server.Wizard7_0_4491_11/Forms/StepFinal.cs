using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms
{
    /// <summary>
    /// The wizard's last step: lists the generator's progress.
    /// </summary>
    public class StepFinal : UserControl
    {
        private readonly ListBox steps = new ListBox { Dock = DockStyle.Fill, Name = "steps" };

        public StepFinal()
        {
            Controls.Add(steps);
        }

        /// <summary>
        /// The steps listed so far.
        /// </summary>
        public ListBox.ObjectCollection Steps
        {
            get { return steps.Items; }
        }

        /// <summary>
        /// Lists one step; a message that starts with "-" tells of a rollback.
        /// </summary>
        public void Forward(string message)
        {
            steps.Items.Add(message.StartsWith("-") ? "Rolled back: " + message.Substring(1) : message);
            steps.TopIndex = steps.Items.Count - 1;
        }
    }
}

using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvDTE;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms
{
    /// <summary>
    /// The wizard dialog: shows what will be generated where, and on Finish runs the generator.
    /// </summary>
    public class WizardDialogWindow : Form
    {
        private readonly WizardType wizardType;
        private readonly Label summary = new Label { Dock = DockStyle.Top, Height = 80, Name = "summary" };
        private readonly Button finish = new Button { Text = "Finish", Name = "finish", Dock = DockStyle.Bottom };

        public WizardDialogWindow(WizardType wizardType)
        {
            this.wizardType = wizardType;
            Text = wizardType == WizardType.WebDav ? "GalsaZa WebDAV Server Wizard" : "GalsaZa CalDAV/CardDAV Server Wizard";
            ClientSize = new Size(520, 320);
            StepFinal = new StepFinal { Dock = DockStyle.Fill };
            Controls.Add(StepFinal);
            Controls.Add(summary);
            Controls.Add(finish);
            finish.Click += (sender, e) => Finish();
        }

        /// <summary>
        /// The project file or web-site folder that the server goes into.
        /// </summary>
        public string ProjectFile { get; set; }

        public GeneratorBase Generator { get; set; }

        public Project Project { get; set; }

        /// <summary>
        /// The view that lists the generator's progress.
        /// </summary>
        public StepFinal StepFinal { get; private set; }

        /// <summary>
        /// Fills the dialog from the generator's params.
        /// </summary>
        public new void Load()
        {
            summary.Text = string.Format("{0} server implementation\r\nProject: {1}\r\nLanguage: {2}, framework {3}\r\nPress Finish to generate it.",
                wizardType == WizardType.WebDav ? "WebDAV" : "CalDAV/CardDAV",
                ProjectFile, Generator.Params.Language, Generator.Params.TargetFramework);
        }

        public DialogResult ShowModal()
        {
            return ShowDialog();
        }

        /// <summary>
        /// Runs the generator off the UI thread, then tells how it went.
        /// </summary>
        private void Finish()
        {
            finish.Enabled = false;
            Task.Run(() => Generator.Generate(StepFinal)).ContinueWith(task => BeginInvoke(new Action(() =>
            {
                if (task.IsFaulted)
                    MessageBox.Show(this, task.Exception.GetBaseException().Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (Generator.NpmCommandFailed)
                    MessageBox.Show(this, "The server was generated, but the npm command that gets the client scripts failed. Run it again by hand.", Text);
                else
                    MessageBox.Show(this, "The server implementation was generated.", Text);
                DialogResult = task.IsFaulted ? DialogResult.Abort : DialogResult.OK;
            })), TaskScheduler.Default);
        }
    }
}

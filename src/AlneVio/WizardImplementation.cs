/*
 * Runs as a project template wizard. RunStarted stores the template's replacement values and the
 * DTE. After the project is created, ProjectFinishedGenerating uses those values to build and show
 * a modal generation dialog, so it depends on RunStarted having run first. The other IWizard
 * members do nothing, and every item is accepted.
 */
using EnvDTE;

using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator;

using Microsoft.VisualStudio.TemplateWizard;

using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlneVio
{
    public class WizardImplementation : IWizard
    {
        #region IWizard Members

        private Dictionary<string, string> _replacementsDictionary;
        private DTE _dte;

        public void BeforeOpeningFile(ProjectItem projectItem)
        {
        }

        public void ProjectFinishedGenerating(Project project)
        {
            try
            {
                string license = GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard.LicenseManager.GetLicense(false);

                // With no license, the wizard stops quietly and only the plain template output
                // remains.
                if (null == license)
                {
                    return;
                }

                // Enum.Parse and the dictionary lookups throw on a missing key or an unknown name;
                // the catch below reports this instead of letting it propagate.
                WizardType wizardType = (WizardType)Enum.Parse(typeof(WizardType), _replacementsDictionary["$wizardtype$"]);
                WizardDialogWindow wizard = new WizardDialogWindow(wizardType);
                // For example, destination C:\src\Demo and safe name Demo give
                // C:\src\Demo\Demo.csproj.
                wizard.ProjectFile = System.IO.Path.Combine(_replacementsDictionary["$destinationdirectory$"], _replacementsDictionary["$safeprojectname$"] + ".csproj");
                // The target framework falls back to "4.6" when the template supplies none; the
                // last argument is true only for the CalDavCardDav wizard type.
                wizard.Generator = new NewProjectGenerator(_dte,
                    _replacementsDictionary["$safeprojectname$"],
                    _replacementsDictionary["$destinationdirectory$"],
                    _replacementsDictionary["$specifiedsolutionname$"],
                    _replacementsDictionary.ContainsKey("$targetframeworkversion$") ? _replacementsDictionary["$targetframeworkversion$"] : "4.6",
                    license,
                    (HostingEnvironment)Enum.Parse(typeof(HostingEnvironment), _replacementsDictionary["$hostingenvironment$"]),
                    (LanguageType)Enum.Parse(typeof(LanguageType), _replacementsDictionary["$languagetype$"]),
                    wizardType == WizardType.CalDavCardDav);
                wizard.Load();

                wizard.ShowModal();
            }
            catch (Exception e)
            {
                // Any failure is shown to the user in a message box rather than being passed back
                // to Visual Studio.
                MessageBox.Show(e.ToString());
            }
        }

        public void ProjectItemFinishedGenerating(ProjectItem projectItem)
        {
        }

        public void RunFinished()
        {
        }

        public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            _replacementsDictionary = replacementsDictionary;
            _dte = (DTE)automationObject;
        }

        public bool ShouldAddProjectItem(string filePath)
        {
            return true;
        }

        #endregion
    }
}

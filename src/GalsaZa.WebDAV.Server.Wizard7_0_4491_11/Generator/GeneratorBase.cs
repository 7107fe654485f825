using System.Windows.Forms;
using GalsaZa.WebDav.Server.SampleGenerator7_0_4491;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Generator
{
    /// <summary>
    /// Facade class for generation code from models.
    /// </summary>
    public abstract class GeneratorBase
    {
        /// <summary>
        /// Method must do: 
        /// a) fill all the properties of <see cref="Params"/>
        /// b) call <see cref="TemplateProcessor.ProcessTemplate"/> to fulfill the template.
        /// </summary>
        public abstract bool Generate(object view);

        /// <summary>
        /// A single instance lives as long as the generator. Callers fill its properties in place
        /// before Generate, and the property never returns null.
        /// </summary>
        private readonly ProcessingParams prms = new ProcessingParams();

        /// <summary>
        /// Parameters to be filled before <see cref="Generate"/> invokation.
        /// </summary>
        public ProcessingParams Params { get { return prms;} }

        /// <summary>
        /// Flag to indicate wether Npm command to install modules in WebDav.sln has failed
        /// </summary>
        public bool NpmCommandFailed { get; set; }
    }
}

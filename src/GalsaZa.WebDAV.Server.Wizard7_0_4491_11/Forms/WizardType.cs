namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.Forms
{
    /// <summary>
    /// What the wizard generates.
    /// </summary>
    public enum WizardType
    {
        WebDav,
        CalDavCardDav
    }
}

namespace AlneVio
{
    static class PkgCmdSetID
    {
        /// <summary>
        /// This set id must match _commandSet in both command classes.
        /// </summary>
        public const string SetID = "87F90D48-6C8F-4249-8306-26F8554B5FC3";
    }
}

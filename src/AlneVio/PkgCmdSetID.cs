namespace AlneVio
{
    static class PkgCmdSetID
    {
        /// <summary>
        /// The command set that both command classes register their commands under.
        /// </summary>
        public const string SetID = "87F90D48-6C8F-4249-8306-26F8554B5FC3";
    }
}

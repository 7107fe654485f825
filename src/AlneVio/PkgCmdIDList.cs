namespace AlneVio
{
    static class PkgCmdIDList
    {
        /// <summary>
        /// These ids must match _commandId in AddWebDavCommand and AddCalDavCommand.
        /// </summary>
        public const uint AddGalsaZaWebDAVServerImpl = 0x0100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x0101;
    }
}

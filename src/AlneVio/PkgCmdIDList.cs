namespace AlneVio
{
    static class PkgCmdIDList
    {
        /// <summary>
        /// The ids that AddWebDavCommand and AddCalDavCommand register their commands under.
        /// </summary>
        public const uint AddGalsaZaWebDAVServerImpl = 0x0100;
        public const uint AddGalsaZaCalDAVCardDAVServerImpl = 0x0101;
    }
}

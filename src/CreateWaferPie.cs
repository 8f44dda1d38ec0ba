namespace NormeDor.Chip
{
    /// <summary>
    /// The network share NG crops are written to when the crop folder is not on drive D: the
    /// share's host and the account to log on to it with.
    /// </summary>
    public static class CreateWaferPie
    {
        public static string AccountName { get; set; } = "";
        public static string PassWord { get; set; } = "";
        /// <summary>
        /// Host name or IP address of the share.
        /// </summary>
        public static string Address { get; set; } = "";
    }
}

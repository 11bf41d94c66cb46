namespace BelraVex.BlameNotifier
{
    public static class ParsingFormatConstants
    {
        /// <summary>
        /// One recipient a line: a name as the VCS's blame prints it (it may hold spaces), then an
        /// e-mail address. A '*' before the name or after the address marks a VIP.
        /// </summary>
        public const string RecipientPattern = @"^\s*(?'starBeforeUser'\*)?\s*(?'user'[^\s*](?:[^*]*?[^\s*])?)\s+(?'email'[^\s*@]+@[^\s*@]+)\s*(?'starAfterEmail'\*)?\s*$";

        /// <summary>
        /// Every group of RecipientPattern that can hold the VIP's '*'.
        /// </summary>
        public static readonly string[] StarGroupNames = { "starBeforeUser", "starAfterEmail" };

        /// <summary>
        /// The dates that the Git, Subversion and Mercurial blame patterns capture.
        /// </summary>
        public static readonly string[] DateFormats = { "yyyy-MM-dd" };

        /// <summary>
        /// A line of "p4 users": "USER &lt;EMAIL&gt; (FULL NAME) accessed DATE".
        /// </summary>
        public const string PerforceUserPattern = @"^(?'user'\S+)\s+<";
        public const string PerforceMailPattern = @"<(?'email'[^<>\s]+@[^<>\s]+)>";
    }
}

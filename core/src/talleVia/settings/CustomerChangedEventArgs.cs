namespace core.talleVia.settings
{
    /// <summary>
    /// Carries the from and to customer IDs for a change of customer; both are fixed at
    /// construction and only internal code can reset them.
    /// </summary>
    public sealed class CustomerChangedEventArgs
    {
        public CustomerChangedEventArgs(long fromCustomer, long toCustomer)
        {
            FromCustomer = fromCustomer;
            ToCustomer = toCustomer;
        }
        /// <summary>
        /// The ID of the FROM customer that is being set
        /// </summary>
        public long FromCustomer { get; internal set; }

        /// <summary>
        /// The ID of the TO customer that is being set
        /// </summary>
        public long ToCustomer { get; internal set; }
    }
}

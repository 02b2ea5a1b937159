namespace TelroZa.Core.Services
{
    /// <summary>
    ///  Enumeration containing the mode of the database, i.e., which database is open
    /// </summary>
    internal enum DatabaseMode
    {
        /// <summary>
        /// Live is the default value of an unset DatabaseMode.
        /// </summary>
        Live,
        Demo
    }
}

/*
 * Holds name strings matching the Renaming and RenameResult view model properties, plus Online and
 * Refreshing.
 */
namespace TelroZa.Core.ViewModels
{
    public static class BTRenameProperties
    {
        public const string Renaming = "Renaming";
        public const string RenameResult = "RenameResult";
        public const string Online = "Online";
        public const string Refreshing = "Refreshing";
    }
}

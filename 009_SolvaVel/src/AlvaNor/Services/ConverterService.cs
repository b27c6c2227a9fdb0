using LcModel;
using MudBlazor;

namespace AlvaNor.Services
{
    /// <summary>
    /// Turns nodes into what the UI shows for them: an icon for the node's row type
    /// (or the common row type of a group) and a label for selects.
    /// </summary>
    public class ConverterService
    {
        /// <summary>The icon of the node's own type (acquire, supply, cleaning, ...).</summary>
        public string TypeToIcon(LcNode node) => IconFor(node?.Type);

        /// <summary>The icon of the type that all rows below the node share; "mixed" when they differ.</summary>
        public string AggregatedTypeToIcon(LcNode node) => IconFor(node?.AggregatedType);

        /// <summary>The text a select shows for a node.</summary>
        public Func<LcNode?, string?> NodeToLabelConverter => node => node?.Label;

        private static string IconFor(string? type) => type switch
        {
            "acquire" => Icons.Material.Filled.ShoppingCart,
            "acquiremaintainrestore" => Icons.Material.Filled.Build,
            "nonrecurringcost" => Icons.Material.Filled.Payments,
            "manage" => Icons.Material.Filled.ManageAccounts,
            "supply" => Icons.Material.Filled.Bolt,
            "cleaning" => Icons.Material.Filled.CleaningServices,
            "income" => Icons.Material.Filled.Savings,
            "nonrecurringincome" => Icons.Material.Filled.AttachMoney,
            "criteria" => Icons.Material.Filled.Checklist,
            "mixed" => Icons.Material.Filled.Category,
            _ => Icons.Material.Filled.Folder,
        };
    }
}

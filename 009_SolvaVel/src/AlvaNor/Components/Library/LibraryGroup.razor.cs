/*
 * Renders the required node group and passes any selected node to the parent through
 * OnGroupSelected.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using C = LcModel.LcNode;

namespace LcComponents;

public partial class LibraryGroup : ComponentBase
{
    [Parameter] public required C group { get; set; }
    [Parameter] public EventCallback<C> OnGroupSelected { get; set; }

    async Task GroupSelected(C node)
        => await OnGroupSelected.InvokeAsync(node);
}

/*
 * Shows and edits a node's settings for price development, impact development and attributes. Two
 * menus list the development entries from the current project. Picking an entry writes its Name
 * into the node, while the chip shows the node's matching label. Both menus and the attribute
 * editor are disabled or read-only when ReadOnly is set. A style block adds zebra striping and
 * borders to tables.
 */
using LcModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace LcComponents
{
    public class RowDetails : ComponentBase
    {
        [Parameter]
        public LcNode Node { get; set; }

        [Parameter]
        public bool ReadOnly { get; set; }

        [Inject]
        private IStringLocalizer<SolvaVel.Resources.ResourceFiles.AppResources> localizer { get; set; }

        [Inject]
        private LcServices.LcProjectService projectService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style element is emitted as raw markup, so its rules apply to every table on the
            // page, not just those in this component. Borders, collapse and full width use
            // !important to override other table styles.
            builder.AddMarkupContent(0, "<style>\r\n\r\n    /* Apply zebra striping to table rows */\r\n    tr:nth-child(even) {\r\n        background-color: var(--mud-palette-table-striped); /* Background color for even rows */\r\n    }\r\n\r\n\r\n    /* Apply border to table and cells */\r\n    table {\r\n        border: 1px solid var(--mud-palette-table-lines) !important; /* Outset black border */\r\n        border-collapse: collapse !important;\r\n        width:100% !important;\r\n          /* Collapse borders into a single border */\r\n    }\r\n\r\n    th, td {\r\n        border: 1px solid var(--mud-palette-table-lines) !important; /* Outset black border */\r\n        padding: 0.5rem !important; /* Optional: Add padding for content */\r\n    }\r\n\r\n</style>\r\n");
            builder.OpenComponent<MudGrid>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(3);
                // md=12 makes the single item span the full grid width from medium screens up.
                gridBuilder.AddComponentParameter(4, "md", 12);
                gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<MudMenu>(6);
                    itemBuilder.AddComponentParameter(7, "T", "string");
                    // When ReadOnly is set the menu cannot open, so the node's price development
                    // cannot be changed from here.
                    itemBuilder.AddComponentParameter(8, "Disabled", ReadOnly);
                    itemBuilder.AddAttribute(9, "ActivatorContent", (RenderFragment<MenuContext>)(context => chipBuilder =>
                    {
                        chipBuilder.OpenComponent<MudChip<string>>(10);
                        chipBuilder.AddComponentParameter(11, "Size", (Size?)Size.Small);
                        // The chip text is the localized caption, a colon and the node's current
                        // label. It therefore reflects the node's value as of the latest render.
                        chipBuilder.AddComponentParameter(12, "Text", $"{localizer["PriceDevelopment"]}:{Node.IndexdevelopmentLabel}");
                        chipBuilder.AddComponentParameter(13, "Color", (Color?)Color.Secondary);
                        // The chip opens and closes the menu itself by calling the menu context's
                        // ToggleAsync.
                        chipBuilder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync));
                        chipBuilder.CloseComponent();
                    }));
                    itemBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(menuBuilder =>
                    {
                        // The project data is read as two levels. Each child of
                        // DevelopmentSetNames is a group, and each grandchild becomes one menu
                        // item. A group with no children adds nothing.
                        foreach (LcNode d in projectService.Project.DevelopmentSetNames.Children)
                        {
                            foreach (LcNode development in d.Children)
                            {
                                menuBuilder.OpenComponent<MudMenuItem>(16);
                                // Since C# 5 each foreach iteration has its own development
                                // variable, so every item's lambda writes its own entry's Name.
                                // The node stores the Name while the chip displays the label.
                                menuBuilder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Node.Indexdevelopment = development.Name));
                                menuBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(19, development.Label)));
                                // The items share sequence numbers and have no key, so Blazor
                                // matches the menu items across renders by position.
                                menuBuilder.CloseComponent();
                            }
                        }
                    }));
                    itemBuilder.CloseComponent();
                    itemBuilder.AddMarkupContent(20, "\r\n\r\n        ");
                    // This second menu follows the same pattern for impact development. It uses
                    // the project's ImpactDevelopmentNames and writes to Node.ImpactDevelopment.
                    itemBuilder.OpenComponent<MudMenu>(21);
                    itemBuilder.AddComponentParameter(22, "T", "string");
                    itemBuilder.AddComponentParameter(23, "Disabled", ReadOnly);
                    itemBuilder.AddAttribute(24, "ActivatorContent", (RenderFragment<MenuContext>)(context => chipBuilder =>
                    {
                        chipBuilder.OpenComponent<MudChip<string>>(25);
                        chipBuilder.AddComponentParameter(26, "Size", (Size?)Size.Small);
                        chipBuilder.AddComponentParameter(27, "Text", $"{localizer["ImpactDevelopment"]}:{Node.ImpactDevelopmentLabel}");
                        chipBuilder.AddComponentParameter(28, "Color", (Color?)Color.Secondary);
                        chipBuilder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync));
                        chipBuilder.CloseComponent();
                    }));
                    itemBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(menuBuilder =>
                    {
                        foreach (LcNode d in projectService.Project.ImpactDevelopmentNames.Children)
                        {
                            foreach (LcNode development in d.Children)
                            {
                                menuBuilder.OpenComponent<MudMenuItem>(31);
                                // As above, each item assigns its own entry's Name, here to the
                                // node's impact development.
                                menuBuilder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Node.ImpactDevelopment = development.Name));
                                menuBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(34, development.Label)));
                                menuBuilder.CloseComponent();
                            }
                        }
                    }));
                    itemBuilder.CloseComponent();
                    itemBuilder.AddMarkupContent(35, "\r\n\r\n \r\n\r\n\r\n        ");
                    // The node's attribute collection is handed to the Attributes component,
                    // together with the same ReadOnly flag.
                    itemBuilder.OpenComponent<Attributes>(36);
                    itemBuilder.AddComponentParameter(37, "Collection", Node.Attributes);
                    itemBuilder.AddComponentParameter(38, "ReadOnly", ReadOnly);
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }


}

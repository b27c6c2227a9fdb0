using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using static AlvaNor.Tests.WebStart.WebStartFixture;

namespace AlvaNor.Tests.WebStart;

/// <summary>The menu's keyboard shortcuts (NavigationShortcuts in the NavMenu), pressed through the hotkeys listener.</summary>
[Collection(WebStartCollection.Name)]
public class NavigationShortcutsTests
{
    [Fact]
    public async Task Alt_and_a_digit_open_the_menu_page_in_that_place()
    {
        var browser = new FakeBrowser();
        await using var ctx = NewContext(browser);
        var app = Start(ctx);
        var navigation = ctx.Services.GetRequiredService<NavigationManager>();
        await OpenTemplate(app, "Kontorhus, 1.200 m²");

        await app.InvokeAsync(() => browser.PressAsync("Digit2", ctrl: false));
        Assert.EndsWith("/project", navigation.Uri);

        await app.InvokeAsync(() => browser.PressAsync("Digit1", ctrl: false));
        Assert.Equal(navigation.BaseUri, navigation.Uri);
    }
}

/*
 * Checks that BlurryDialog closes with Canceled false and data true on Ok, and as canceled with no
 * data on Cancel. Also checks that Register's button goes to the login page.
 */
using CrowdSafeMap.Dialog;
using CrowdSafeMap.Pages;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class DialogAndRegisterTests : AppTestContext
{
    [Theory]
    [InlineData("Ok", false, true)]
    [InlineData("Cancel", true, null)]
    public async Task BlurryDialogClosesWithTheButtonsResult(string button, bool canceled, bool? data)
    {
        // The popover and dialog providers are rendered first so that ShowAsync has somewhere to
        // draw the dialog.
        Render<MudPopoverProvider>();
        var provider = Render<MudDialogProvider>();
        var dialogs = Services.GetRequiredService<IDialogService>();
        var dialog = await provider.InvokeAsync(() => dialogs.ShowAsync<BlurryDialog>("Confirm"));

        Click(provider, button);

        var result = await dialog.Result;
        Assert.Equal(canceled, result!.Canceled);
        Assert.Equal(data, result.Data);
    }

    [Fact]
    public void RegisterGoesToLogin()
    {
        var cut = Render<Register>();

        Click(cut, "Register");

        Assert.Equal("http://localhost/login", NavigatedTo);
    }
}

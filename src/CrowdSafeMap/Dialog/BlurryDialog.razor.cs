/*
 * Renders a MudBlazor dialog by hand in BuildRenderTree, with fixed placeholder content and a
 * Cancel and an Ok button. Both buttons end the dialog through the cascaded MudDialogInstance, so
 * the component only works when it is shown through the MudBlazor dialog service, which supplies
 * that instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace CrowdSafeMap.Dialog;

public class BlurryDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing dialog. Submit and Cancel both dereference it, and the property
    /// stays null when the component is rendered outside a dialog.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content => content.AddContent(2, "Dialog Content")));
        builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(4);
            // The EventCallback targets this component, so Blazor re-renders it after the click
            // handler runs.
            actions.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(6, "ChildContent", (RenderFragment)(button => button.AddContent(7, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(8);
            actions.AddAttribute(9, "Color", Color.Primary);
            actions.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(11, "ChildContent", (RenderFragment)(button => button.AddContent(12, "Ok")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Ok(true) completes the caller's awaited dialog result with the data true. Cancel marks that
    /// result as canceled and carries no data.
    /// </summary>
    private void Submit() => MudDialog.Close(DialogResult.Ok(true));
    private void Cancel() => MudDialog.Cancel();
}

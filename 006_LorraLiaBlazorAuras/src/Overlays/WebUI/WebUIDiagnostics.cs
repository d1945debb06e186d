/*
 * A Blazor component typed to IWebUIAuraOverlay whose render tree is empty, so placing it on a
 * page draws nothing.
 */
using System.Runtime;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PoeShared.Blazor;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public class WebUIDiagnostics : BlazorReactiveComponent<IWebUIAuraOverlay>
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}

/*
 * A component with an empty render tree, so rendering it outputs nothing.
 */
using Microsoft.AspNetCore.Components;

namespace LorraLia.BlazorAuras;

public class _Imports : ComponentBase
{
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
}

/*
 * Checks the first-render behaviour of a WebUIComponent. Before Refresh the markup is empty. After
 * Refresh the element is measured through getElementSize, the size is written to the overlay, and
 * HandleAfterFirstRender runs once even when Refresh is called again.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Bunit;
using LorraLia.BlazorAuras.Overlays.WebUI;
using LorraLia.Scripting.Api;
using LorraLia.Shared.Model;
using LorraLia.Shared.Scripting;
using LorraLia.Web.Repl;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PoeShared.Blazor;
using Unity;
using Xunit;

namespace LorraLia.BlazorAuras.Tests;

public class WebUIComponentTests
{
    private sealed class Panel : WebUIComponent
    {
        /// <summary>
        /// This is a field rather than a property because Interlocked.Increment needs a ref to it.
        /// </summary>
        public int HookRuns;

        protected override Task HandleAfterFirstRender()
        {
            Interlocked.Increment(ref HookRuns);
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddMarkupContent(0, "<p>panel</p>");
    }

    [Fact]
    public async Task FirstRenderFeedsMeasuredSizeToOverlayAndRunsHookOnce()
    {
        using var blazor = new BunitContext();
        blazor.JSInterop.Setup<Size>("getElementSize", _ => true).SetResult(new Size(640, 48));
        var overlay = new WebUIOverlay(new ReplProject());
        var container = new UnityContainer()
            .RegisterType<IEyeContext, EyeContext>()
            .RegisterType<IAuraTreeScriptingApi, AuraTreeScriptingApi>()
            .RegisterType<IVariablesScriptingApi, VariablesScriptingApi>()
            .RegisterInstance<IWebUIAuraOverlay>(overlay)
            .RegisterInstance(new ComponentContext { JsRuntime = blazor.JSInterop.JSRuntime });
        // bunit creates Panel through the container, so the overlay, context and scripting
        // services are injected.
        blazor.ComponentFactories.Add(typeof(Panel).IsAssignableFrom, type => (IComponent)container.Resolve(type));

        var panel = blazor.Render<Panel>();
        // Until Refresh the component renders nothing, yet its Variables have already been
        // injected.
        Assert.Equal("", panel.Markup);
        Assert.NotNull(panel.Instance.Variables);

        await panel.Instance.Refresh();
        // The hook and the size update happen asynchronously, so the test polls for up to five
        // seconds.
        Assert.True(SpinWait.SpinUntil(() => panel.Instance.HookRuns == 1 && !overlay.EstimatedContentSize.IsEmpty, TimeSpan.FromSeconds(5)));
        // A second Refresh, followed by a short pause, shows that the hook does not run again and
        // the size does not change.
        await panel.Instance.Refresh();
        await Task.Delay(100);

        Assert.Equal("<p>panel</p>", panel.Markup);
        Assert.Equal(new Size(640, 48), overlay.EstimatedContentSize);
        Assert.Equal(1, panel.Instance.HookRuns);
    }
}

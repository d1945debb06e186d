// The host's part: a Unity container with the host stand-ins, the module loaded, the overlay resolved,
// and a WebUIComponent rendered without a browser (bunit), its measured size reaching the overlay.
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Bunit;
using LorraLia.BlazorAuras.Overlays.WebUI;
using LorraLia.BlazorAuras.Prism;
using LorraLia.Scripting.Api;
using LorraLia.Shared.Model;
using LorraLia.Shared.Scripting;
using LorraLia.Web.Repl;
using LorraLia.Web.Repl.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PoeShared.Blazor;
using Unity;

// The registry is registered as an instance, so the templates the module adds show up in this same
// object and are printed below.
var templates = new ReplTemplateRegistry();
var container = new UnityContainer()
    .RegisterInstance<IReplTemplateRegistry>(templates)
    .RegisterSingleton<ICoreLibrarySourceLoader, CoreLibrarySourceLoader>()
    .RegisterType<IReplProject, ReplProject>()
    .RegisterType<IEyeContext, EyeContext>()
    .RegisterType<IAuraTreeScriptingApi, AuraTreeScriptingApi>()
    .RegisterType<IVariablesScriptingApi, VariablesScriptingApi>();
// Initialize runs after the registrations because it resolves the registry and the loader from the
// container.
new BlazorAurasModule().Initialize(container);
Console.WriteLine($"REPL templates: {string.Join(", ", templates.Templates.Select(x => x.Name))}");

var overlay = container.Resolve<IWebUIAuraOverlay>();
Console.WriteLine($"Overlay resolved: {overlay.GetType().FullName}");

using var blazor = new BunitContext();
// Every getElementSize call returns 320 by 120 through the bunit JavaScript interop.
blazor.JSInterop.Setup<Size>("getElementSize", _ => true).SetResult(new Size(320, 120));
// The child container adds the overlay and a ComponentContext that carries the JavaScript runtime
// and an element reference. Components resolved from it get these without any change to the
// parent.
var content = container.CreateChildContainer()
    .RegisterInstance(overlay)
    .RegisterInstance(new ComponentContext { JsRuntime = blazor.JSInterop.JSRuntime, ElementReference = new("panel") });
// bunit builds every WebUIComponent type through Unity, so the component's dependencies are
// injected.
blazor.ComponentFactories.Add(typeof(WebUIComponent).IsAssignableFrom, type => (IComponent)content.Resolve(type));

var panel = blazor.Render<HelloPanel>();
// The first render shows no markup; content appears only after Refresh, as the component tests
// show.
await panel.Instance.Refresh();
// The size arrives asynchronously after the first render. The result of the wait is not checked,
// so if five seconds pass with no size, 0x0 is printed.
SpinWait.SpinUntil(() => !overlay.EstimatedContentSize.IsEmpty, TimeSpan.FromSeconds(5));
Console.WriteLine($"Rendered: {panel.Markup}");
Console.WriteLine($"Size received: {overlay.EstimatedContentSize.Width}x{overlay.EstimatedContentSize.Height}");

internal sealed class HelloPanel : WebUIComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div>Hello from a WebUI aura</div>");
    }
}

/*
 * Checks that BlazorAurasModule.Initialize registers the WebUI overlay. It also checks that the
 * CSS and Javascript templates are in the registry by the time the core library loader's
 * EnsureInitialized runs.
 */
using System.Collections.Generic;
using System.Linq;
using LorraLia.BlazorAuras.Overlays.WebUI;
using LorraLia.BlazorAuras.Prism;
using LorraLia.Shared.Services;
using LorraLia.Web.Repl;
using LorraLia.Web.Repl.Shared;
using Unity;
using Xunit;

namespace LorraLia.BlazorAuras.Tests;

public class BlazorAurasModuleTests
{
    /// <summary>
    /// Records the template names at the moment EnsureInitialized is called, so the test can see
    /// what was registered before loading.
    /// </summary>
    private sealed class RecordingLoader(IReplTemplateRegistry templates) : ICoreLibrarySourceLoader
    {
        public List<string> TemplatesAtLoad { get; } = new();

        public void EnsureInitialized() => TemplatesAtLoad.AddRange(templates.Templates.Select(x => x.Name));
    }

    [Fact]
    public void InitializeRegistersOverlayAndMakesTemplatesKnownBeforeCoreLibraryLoads()
    {
        var templates = new ReplTemplateRegistry();
        var loader = new RecordingLoader(templates);
        var container = new UnityContainer()
            .RegisterInstance<IReplTemplateRegistry>(templates)
            .RegisterInstance<ICoreLibrarySourceLoader>(loader)
            .RegisterType<IReplProject, ReplProject>();

        new BlazorAurasModule().Initialize(container);

        // Both names are present at load time, in this order.
        Assert.Equal(new[] { "CSS", "Javascript" }, loader.TemplatesAtLoad);
        container.Resolve<IAuraComponentsLibraryInitializationService>();
        // Resolving the initialization service afterwards does not add the templates a second
        // time.
        Assert.Equal(2, templates.Templates.Count);
        var overlay = Assert.IsType<WebUIOverlay>(container.Resolve<IWebUIAuraOverlay>());
        Assert.NotNull(overlay.Project);
        Assert.Empty(overlay.Diagnostics);
    }
}

using LorraLia.BlazorAuras.Overlays.WebUI.Templates;
using LorraLia.Shared.Services;
using LorraLia.Web.Repl.Shared;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

/// <summary>
/// Makes the module's REPL templates known to the REPL.
/// </summary>
public sealed class BlazorReplInitializationService : IAuraComponentsLibraryInitializationService
{
    public BlazorReplInitializationService(IReplTemplateRegistry templates)
    {
        templates.Add(new CssReplTemplate());
        templates.Add(new JavascriptReplTemplate());
    }
}

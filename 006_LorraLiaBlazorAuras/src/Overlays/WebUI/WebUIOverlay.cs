/*
 * Holds the state of a WebUI aura overlay: the project from the container, the compilation
 * diagnostics, browser hotkeys, the view type, and the content size that components write back
 * after measuring.
 */
using System;
using System.Drawing;
using LorraLia.Web.Repl;
using PoeShared.Scaffolding;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public sealed class WebUIOverlay : IWebUIAuraOverlay
{
    public WebUIOverlay(IReplProject project)
    {
        Project = project;
    }

    /// <summary>
    /// Created empty for each overlay and exposed only through the read-only interface.
    /// </summary>
    public IReadOnlyObservableCollection<CompilationDiagnostic> Diagnostics { get; } = new ObservableCollectionEx<CompilationDiagnostic>();

    public IReplProject Project { get; }

    public bool EnableBrowserHotkeys { get; set; }

    public Type ViewType { get; set; }

    public Size EstimatedContentSize { get; set; }
}

/*
 * Describes an aura overlay that hosts a web view, exposing its compile diagnostics, REPL project,
 * view type and a browser-hotkeys switch.
 */
using System;
using System.Reactive;
using LorraLia.Shared.Overlays;
using LorraLia.Web.Repl;
using LorraLia.Web.Repl.Shared;
using PoeShared.Scaffolding;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public interface IWebUIAuraOverlay : IAuraOverlay
{
    IReadOnlyObservableCollection<CompilationDiagnostic> Diagnostics { get; }

    IReplProject Project { get; }

    bool EnableBrowserHotkeys { get; }
    
    Type ViewType { get; }
}

/*
 * Scripting surface for a web overlay: it reports whether the overlay is active, activates it, and
 * streams preview key-down events.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using LorraLia.Scripting.Api;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public interface IWebUIOverlayScriptingApi : IScriptingApi
{
    bool IsActive { get; }
    
    bool Activate();
    
    IObservable<KeyEventArgs> WhenPreviewKeyDown { get; }
}

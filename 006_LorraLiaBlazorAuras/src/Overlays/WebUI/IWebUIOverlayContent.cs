/*
 * The content side of a web overlay holds a settable view type and Blazor control and a Unity
 * container, and offers an Activate call with a bool result.
 */
using System;
using System.Reactive;
using LorraLia.Shared.Overlays;
using LorraLia.Shared.ViewModels;
using PoeShared.Blazor.Wpf;
using Unity;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public interface IWebUIOverlayContent : IAuraOverlayContent
{
    Type ViewType { get; set; }
    
    IBlazorContentControl ContentControl { get; set; }
    
    IUnityContainer Container { get; }

    bool Activate();
}

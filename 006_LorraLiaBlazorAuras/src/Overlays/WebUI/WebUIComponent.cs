/*
 * Base class for web overlay views bound to an IWebUIAuraOverlay, with the eye context, aura tree
 * and variables APIs injected by Unity through its properties. It seals the Blazor lifecycle
 * hooks, leaving HandleAfterFirstRender as the subclass extension point. After the first render, a
 * worker task requests the element's size, wires the reply to the overlay's estimated content
 * size, and then runs that hook. Log messages carry the concrete type name as a prefix.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using LorraLia.Scripting.Api;
using LorraLia.Shared.Model;
using LorraLia.Shared.Overlays;
using LorraLia.Shared.Scripting;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PoeShared;
using PoeShared.Blazor;
using PoeShared.Native;
using PoeShared.Scaffolding;
using PropertyBinder;
using Unity;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public abstract class WebUIComponent : BlazorReactiveComponent<IWebUIAuraOverlay>
{
    [Dependency]
    public IEyeContext Context { get; init; }
    
    [Dependency]
    public IAuraTreeScriptingApi AuraTree { get; init; }
    
    [Dependency]
    public IVariablesScriptingApi Variables { get; init; }

    public TimeSpan RefreshTimeout { get; set; } = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Runs once after the first render, on a worker thread rather than the render thread; the
    /// default does nothing.
    /// </summary>
    protected virtual Task HandleAfterFirstRender()
    {
        return Task.CompletedTask;
    }

    protected sealed override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            $"Executing {nameof(HandleAfterFirstRender)}".LogVerbose();
            // Runs off the render thread so measuring and the subclass hook do not block
            // rendering. Their failures are logged, as the caller does not observe this task.
            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10));
                // Subscribe does not wait for the JS reply, so HandleAfterFirstRender may start
                // before EstimatedContentSize is set; the subscription is kept in Anchors.
                ComponentContext.JsRuntime.GetElementSize(ComponentContext.ElementReference)
                    .LogVerbose(r => $"Size (JSRuntime.InvokeAsync): {r.Width}x{r.Height}")
                    .Subscribe(r => TargetOverlay.EstimatedContentSize = new Size(r.Width, r.Height),
                        e => Log.Warn("Failed to measure the element", e)).AddTo(Anchors);
                
                await HandleAfterFirstRender();
                
                Log.Debug($"Finished {nameof(HandleAfterFirstRender)}");
            }).ContinueWith(t => Log.Warn($"Failed {nameof(HandleAfterFirstRender)}", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    protected sealed override void OnInitialized()
    {
    }

    protected sealed override Task OnInitializedAsync()
    {
        return Task.CompletedTask;
    }

    protected sealed override void OnParametersSet()
    {
    }

    protected sealed override bool ShouldRender() => true;

    protected sealed override Task OnAfterRenderAsync(bool firstRender)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns without calling the base, so whatever the base does when parameters arrive does not
    /// happen for these components.
    /// </summary>
    public sealed override Task SetParametersAsync(ParameterView parameters)
    {
        return Task.CompletedTask;
    }

    protected sealed override Task OnParametersSetAsync()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// For a subclass named MyView, messages read "[MyView] ...".
    /// </summary>
    protected override PoeShared.Logging.IFluentLog PrepareLogger()
    {
        return Log.WithPrefix($"[{GetType().Name}]");
    }
    
    /// <summary>
    /// Each call builds a new binder; TContext only sets its type.
    /// </summary>
    protected static Binder<TContext> CreateBinder<TContext>()
        where TContext : class
    {
        return new(TrackingNotificationMode.OnScopeHandles);
    }
}

// Stand-in for the host program's PoeShared library: only the members that LorraLia.BlazorAuras uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using log4net;
using log4net.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using PoeShared.Logging;
using Unity;

namespace PoeShared.Logging
{
    public interface IFluentLog
    {
        void Debug(string message);

        void Warn(string message, Exception exception);

        IFluentLog WithPrefix(string prefix);
    }

    public sealed class FluentLog(ILog log, string prefix = "") : IFluentLog
    {
        public void Debug(string message) => log.Debug(prefix + message);

        public void Warn(string message, Exception exception) => log.Warn(prefix + message, exception);

        public void Verbose(string message) => log.Logger.Log(typeof(FluentLog), Level.Verbose, prefix + message, null);

        public IFluentLog WithPrefix(string newPrefix) => new FluentLog(log, prefix + newPrefix + " ");
    }
}

namespace PoeShared
{
    public static class LogExtensions
    {
        private static readonly FluentLog Log = new(LogManager.GetLogger(typeof(LogExtensions)));

        public static void LogVerbose(this string message) => Log.Verbose(message);

        public static IObservable<T> LogVerbose<T>(this IObservable<T> source, Func<T, string> format) => source.Do(x => format(x).LogVerbose());
    }
}

namespace PoeShared.Scaffolding
{
    public interface IReadOnlyObservableCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged;

    public class ObservableCollectionEx<T> : ObservableCollection<T>, IReadOnlyObservableCollection<T>;

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable anchors) where T : IDisposable
        {
            anchors.Add(disposable);
            return disposable;
        }
    }
}

namespace PoeShared.Prism
{
    public static class SerializationExtensions
    {
        public static string AsSerializedString(this object value) => JsonConvert.SerializeObject(value, Formatting.Indented);

        public static T FullClone<T>(this T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
    }
}

namespace PoeShared.Native
{
    public static class JsRuntimeExtensions
    {
        public static IObservable<Size> GetElementSize(this IJSRuntime jsRuntime, ElementReference element) =>
            Observable.FromAsync(() => jsRuntime.InvokeAsync<Size>("getElementSize", element).AsTask());
    }
}

namespace PoeShared.Modularity
{
    public abstract class DynamicModule
    {
        public void Initialize(IUnityContainer container)
        {
            RegisterTypesInternal(container);
            OnInitializedInternal(container);
        }

        protected abstract void RegisterTypesInternal(IUnityContainer container);

        protected abstract void OnInitializedInternal(IUnityContainer container);
    }
}

namespace PoeShared.Blazor
{
    public sealed class ComponentContext
    {
        public IJSRuntime JsRuntime { get; init; }

        public ElementReference ElementReference { get; init; }
    }

    /// <summary>
    /// Built through Unity, which injects the hosting context and the overlay. Renders when the host calls Refresh.
    /// </summary>
    public abstract class BlazorReactiveComponent<T> : ComponentBase, IDisposable where T : class
    {
        protected BlazorReactiveComponent()
        {
            Log = new FluentLog(LogManager.GetLogger(GetType()));
            Log = PrepareLogger();
        }

        [Dependency] public ComponentContext ComponentContext { get; init; }

        [Dependency] public T TargetOverlay { get; init; }

        public CompositeDisposable Anchors { get; } = new();

        public IFluentLog Log { get; }

        protected virtual IFluentLog PrepareLogger() => Log;

        public Task Refresh() => InvokeAsync(StateHasChanged);

        public void Dispose() => Anchors.Dispose();
    }
}

namespace PoeShared.Blazor.Wpf
{
    public interface IBlazorContentControl;
}

/*
 * Registers the web overlay type and a singleton library-initialization service with Unity. At
 * initialization it then builds that singleton and makes sure the core library sources are loaded.
 */
using LorraLia.BlazorAuras.Overlays.WebUI;
using LorraLia.Shared.Services;
using LorraLia.Web.Repl;
using LorraLia.Web.Repl.Shared;
using log4net;
using PoeShared.Modularity;
using PropertyBinder;
using Unity;

namespace LorraLia.BlazorAuras.Prism;

public class BlazorAurasModule : DynamicModule
{
    protected override void RegisterTypesInternal(IUnityContainer container)
    {
        container.RegisterType<IWebUIAuraOverlay, WebUIOverlay>();
        container.RegisterSingleton<IAuraComponentsLibraryInitializationService, BlazorReplInitializationService>();
    }

    protected override void OnInitializedInternal(IUnityContainer container)
    {
        // The result is discarded; resolving it here is what constructs the singleton.
        container.Resolve<IAuraComponentsLibraryInitializationService>();
        container.Resolve<ICoreLibrarySourceLoader>()
            .EnsureInitialized();
    }
}

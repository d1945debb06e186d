// Stand-in for the PropertyBinder library used by the host program: the constructor the module calls.
namespace PropertyBinder;

public enum TrackingNotificationMode
{
    OnScopeHandles,
}

public sealed class Binder<TContext>(TrackingNotificationMode mode) where TContext : class
{
    public TrackingNotificationMode Mode { get; } = mode;
}

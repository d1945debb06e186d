using UiPath.Service.Api;

namespace UiPath.CommandLine;

/// <summary>The command line answers no callbacks from the user operations.</summary>
public sealed class DummyUserOperationsCallback : IUserOperationsCallback;

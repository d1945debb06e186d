// Stand-in for the host program LorraLia: its overlay, scripting, settings and REPL types, only as far as LorraLia.BlazorAuras uses them.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LorraLia.Web.Repl;
using LorraLia.Web.Repl.Shared;

namespace LorraLia.Shared
{
    public interface IHasLinkedAuraIds
    {
        IReadOnlyList<string> LinkedAuraIds { get; }

        IReadOnlyList<string> LinkedFolderIds { get; }

        void ReplaceId(string previousId, string newId);
    }
}

namespace LorraLia.Shared.Modularity
{
    public sealed class AuraEvaluatorProperties
    {
        public List<string> AuraIds { get; set; } = new();

        public List<string> AuraFolderIds { get; set; } = new();

        public void ReplaceAuraId(string previousId, string newId)
        {
            for (var i = 0; i < AuraIds.Count; i++)
            {
                if (AuraIds[i] == previousId)
                {
                    AuraIds[i] = newId;
                }
            }
        }

        public override bool Equals(object obj) =>
            obj is AuraEvaluatorProperties other && AuraIds.SequenceEqual(other.AuraIds) && AuraFolderIds.SequenceEqual(other.AuraFolderIds);

        public override int GetHashCode() => string.Join("\n", AuraIds.Append("").Concat(AuraFolderIds)).GetHashCode();
    }
}

namespace LorraLia.Shared.Overlays
{
    public interface IAuraOverlay
    {
        Size EstimatedContentSize { get; set; }
    }
}

namespace LorraLia.Shared.ViewModels
{
    public interface IAuraOverlayContent;
}

namespace LorraLia.Shared.Model
{
    public interface IEyeContext;

    public sealed class EyeContext : IEyeContext;
}

namespace LorraLia.Shared.Services
{
    public interface IAuraComponentsLibraryInitializationService;
}

namespace LorraLia.Scripting.Api
{
    public interface IScriptingApi;

    public interface IAuraTreeScriptingApi : IScriptingApi;

    public sealed class AuraTreeScriptingApi : IAuraTreeScriptingApi;
}

namespace LorraLia.Shared.Scripting
{
    public interface IVariablesScriptingApi : LorraLia.Scripting.Api.IScriptingApi;

    public sealed class VariablesScriptingApi : IVariablesScriptingApi;
}

namespace LorraLia.Scripting.Projects
{
    public sealed record EyeProjectProperties;
}

namespace LorraLia.Controls.Overlay.Models
{
    public enum OverlayType;

    public enum LockingBehavior;

    public enum ControlHandlingBehavior;

    public sealed record NativeWindowPositionProperties;

    public sealed record ScreenAreaProperties;

    public abstract class AuraOverlayPropertiesBase
    {
        public virtual int Version { get; set; }

        public int? RootAuraId { get; set; }

        public int? ParentAuraId { get; set; }

        public OverlayType OverlayType { get; set; }

        public NativeWindowPositionProperties NativeWindowPositionProperties { get; set; }

        public ScreenAreaProperties ScreenAreaProperties { get; set; }

        public LockingBehavior LockingBehavior { get; set; }

        public ControlHandlingBehavior ControlHandlingBehavior { get; set; }

        public int ZIndex { get; set; }

        public virtual bool Equals(AuraOverlayPropertiesBase other) =>
            other != null && Version == other.Version && RootAuraId == other.RootAuraId && ParentAuraId == other.ParentAuraId &&
            OverlayType == other.OverlayType && Equals(NativeWindowPositionProperties, other.NativeWindowPositionProperties) &&
            Equals(ScreenAreaProperties, other.ScreenAreaProperties) && LockingBehavior == other.LockingBehavior &&
            ControlHandlingBehavior == other.ControlHandlingBehavior && ZIndex == other.ZIndex;

        public abstract AuraOverlayPropertiesBase Clone();
    }
}

namespace LorraLia.Web.Repl
{
    public interface IReplProject;

    public sealed class ReplProject : IReplProject;

    public sealed class CompilationDiagnostic;

    public interface ICoreLibrarySourceLoader
    {
        void EnsureInitialized();
    }

    public sealed class CoreLibrarySourceLoader : ICoreLibrarySourceLoader
    {
        public bool IsInitialized { get; private set; }

        public void EnsureInitialized() => IsInitialized = true;
    }
}

namespace LorraLia.Web.Repl.Shared
{
    public abstract record ReplTemplate
    {
        public abstract string Name { get; init; }

        public abstract IEnumerable<CodeFile> Generate(IReplProject project);
    }

    public sealed record CodeFile(string Name, string Content);

    public interface IReplTemplateRegistry
    {
        IReadOnlyCollection<ReplTemplate> Templates { get; }

        void Add(ReplTemplate template);
    }

    public sealed class ReplTemplateRegistry : IReplTemplateRegistry
    {
        private readonly List<ReplTemplate> templates = new();

        public IReadOnlyCollection<ReplTemplate> Templates => templates;

        public void Add(ReplTemplate template) => templates.Add(template);
    }
}

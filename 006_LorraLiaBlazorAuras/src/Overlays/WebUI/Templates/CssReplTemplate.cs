/*
 * A REPL template named "CSS" whose Generate ignores the project and yields an empty sequence, so
 * choosing it adds no code files.
 */
using System.Collections.Generic;
using System.Linq;
using LorraLia.Scripting.Projects;
using LorraLia.Web.Repl;
using LorraLia.Web.Repl.Shared;

namespace LorraLia.BlazorAuras.Overlays.WebUI.Templates;

public record CssReplTemplate : ReplTemplate
{
    public override string Name { get; init; } = "CSS";

    public override IEnumerable<CodeFile> Generate(IReplProject project)
    {
        return Enumerable.Empty<CodeFile>();
    }
}

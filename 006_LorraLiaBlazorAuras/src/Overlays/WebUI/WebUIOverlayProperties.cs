/*
 * Serializable settings for a web overlay: the base overlay fields, plus project settings, script
 * references to linked auras and folders, and a browser-hotkeys flag. Equality, hashing and Clone
 * each list the fields by hand, so a new property must be added to each of them to take part.
 */
using System;
using System.Collections.Generic;
using LorraLia.Controls.Overlay.Models;
using LorraLia.Scripting.Projects;
using LorraLia.Shared;
using LorraLia.Shared.Modularity;
using LorraLia.Web.Repl;
using Newtonsoft.Json;
using PoeShared.Prism;

namespace LorraLia.BlazorAuras.Overlays.WebUI;

public sealed class WebUIOverlayProperties : AuraOverlayPropertiesBase, IHasLinkedAuraIds, IEquatable<WebUIOverlayProperties>
{
    public EyeProjectProperties ProjectProperties { get; set; }
    
    public AuraEvaluatorProperties ScriptReferences { get; set; }

    /// <summary>
    /// When ScriptReferences is null, each read returns a new empty list, never null; JSON skips it
    /// because it is derived.
    /// </summary>
    [JsonIgnore] public IReadOnlyList<string> LinkedAuraIds => ScriptReferences?.AuraIds ?? new List<string>();
    
    [JsonIgnore] public IReadOnlyList<string> LinkedFolderIds => ScriptReferences?.AuraFolderIds ?? new List<string>();

    public bool EnableBrowserHotkeys { get; set; }

    /// <summary>
    /// Does nothing when ScriptReferences is null.
    /// </summary>
    public void ReplaceId(string previousId, string newId)
    {
        ScriptReferences?.ReplaceAuraId(previousId, newId);
    }
    
    public override int Version { get; set; }

    public override string ToString()
    {
        return this.AsSerializedString();
    }
    
    public static bool operator !=(WebUIOverlayProperties left, WebUIOverlayProperties right) => !(left == right);

    public static bool operator ==(WebUIOverlayProperties left, WebUIOverlayProperties right) => Equals(left, right);

    /// <summary>
    /// Each field is mixed in as hash = hash * 397 XOR field, wrapping on overflow. For example,
    /// starting from 1 with ParentAuraId 2, the second step gives 397 ^ 2 = 399. Missing ids and
    /// null reference fields count as 0. EnableBrowserHotkeys is not mixed in, so overlays that
    /// differ only there share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = RootAuraId.GetValueOrDefault();
            hashCode = (hashCode * 397) ^ ParentAuraId.GetValueOrDefault();
            hashCode = (hashCode * 397) ^ (int)OverlayType;
            hashCode = (hashCode * 397) ^ (NativeWindowPositionProperties != null ? NativeWindowPositionProperties.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (ScreenAreaProperties != null ? ScreenAreaProperties.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (ProjectProperties != null ? ProjectProperties.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (ScriptReferences != null ? ScriptReferences.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (int)LockingBehavior;
            hashCode = (hashCode * 397) ^ (int)ControlHandlingBehavior;
            hashCode = (hashCode * 397) ^ ZIndex;
            hashCode = (hashCode * 397) ^ Version;
            return hashCode;
        }
    }

    public override bool Equals(object obj)
    {
        // The same reference is equal at once; any other type, including null, is unequal.
        return ReferenceEquals(this, obj) || obj is WebUIOverlayProperties other && Equals(other);
    }

    /// <summary>
    /// Only delegates to the base comparison and checks none of the WebUI-specific fields itself.
    /// </summary>
    public sealed override bool Equals(AuraOverlayPropertiesBase other)
    {
        return base.Equals(other);
    }

    public bool Equals(WebUIOverlayProperties other)
    {
        if (ReferenceEquals(null, other))
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Project settings and script references are compared with the static object.Equals, so
        // two nulls match and a null never matches a non-null value.
        return base.Equals(other) &&
               Equals(ProjectProperties, other.ProjectProperties) &&
               Equals(ScriptReferences, other.ScriptReferences) &&
               EnableBrowserHotkeys == other.EnableBrowserHotkeys;
    }

    /// <summary>
    /// Copies the base fields and the WebUI-specific fields; reference fields are deep copies.
    /// </summary>
    public override WebUIOverlayProperties Clone()
    {
        return new()
        {
            Version = Version,
            RootAuraId = RootAuraId,
            ParentAuraId = ParentAuraId,
            OverlayType = OverlayType,
            NativeWindowPositionProperties = NativeWindowPositionProperties?.FullClone(),
            ScreenAreaProperties = ScreenAreaProperties?.FullClone(),
            LockingBehavior = LockingBehavior,
            ControlHandlingBehavior = ControlHandlingBehavior,
            ZIndex = ZIndex,
            ProjectProperties = ProjectProperties?.FullClone(),
            ScriptReferences = ScriptReferences?.FullClone(),
            EnableBrowserHotkeys = EnableBrowserHotkeys,
        };
    }
}

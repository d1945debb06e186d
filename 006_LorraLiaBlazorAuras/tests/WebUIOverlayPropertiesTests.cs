/*
 * Checks WebUIOverlayProperties' value behaviour: equality and hashing, deep cloning, a JSON round
 * trip through ToString, and id renaming through ReplaceId. Every test builds fresh objects with
 * Create, so equal results come from comparing values, not shared references.
 */
using System.Collections.Generic;
using LorraLia.BlazorAuras.Overlays.WebUI;
using LorraLia.Controls.Overlay.Models;
using LorraLia.Scripting.Projects;
using LorraLia.Shared.Modularity;
using Newtonsoft.Json;
using Xunit;

namespace LorraLia.BlazorAuras.Tests;

public class WebUIOverlayPropertiesTests
{
    /// <summary>
    /// Each call returns a new object with its own lists, so changing one result never affects
    /// another.
    /// </summary>
    private static WebUIOverlayProperties Create() => new()
    {
        ProjectProperties = new EyeProjectProperties(),
        ScriptReferences = new AuraEvaluatorProperties { AuraIds = new() { "a", "b" }, AuraFolderIds = new() { "f" } },
        EnableBrowserHotkeys = true,
        Version = 3,
        ZIndex = 7,
        RootAuraId = 11,
    };

    [Fact]
    public void EqualityCoversWebUIFieldsButBaseTypedComparisonDoesNot()
    {
        var other = Create();
        other.ScriptReferences.AuraIds.Add("c");
        var noHotkeys = Create();
        noHotkeys.EnableBrowserHotkeys = false;

        Assert.True(Create() == Create());
        Assert.Equal(Create().GetHashCode(), Create().GetHashCode());
        Assert.True(Create() != other);
        Assert.False(Create().Equals((object)noHotkeys));
        // The hash ignores EnableBrowserHotkeys: two objects that differ only there are unequal
        // but still hash the same.
        Assert.Equal(Create().GetHashCode(), noHotkeys.GetHashCode());
        // The base-typed overload does not see the extra aura id, so the two compare equal through
        // it.
        Assert.True(Create().Equals((AuraOverlayPropertiesBase)other));
        // This object shares Version and RootAuraId but not ZIndex, so it must be unequal even
        // through the base-typed overload.
        Assert.False(Create().Equals((AuraOverlayPropertiesBase)new WebUIOverlayProperties { Version = 3, ZIndex = 8, RootAuraId = 11 }));
        Assert.False(Create().Equals(null));
    }

    [Fact]
    public void CloneCopiesAllFieldsDeeply()
    {
        var original = Create();
        original.ParentAuraId = 5;
        // Setting these before cloning makes the equality assertion below cover their copying too.
        original.OverlayType = (OverlayType)2;
        original.NativeWindowPositionProperties = new NativeWindowPositionProperties();

        var clone = original.Clone();
        Assert.Equal(original, clone);
        // Adding to the clone's list while the original keeps two ids shows that ScriptReferences
        // is copied, not shared.
        clone.ScriptReferences.AuraIds.Add("c");

        Assert.Equal(new[] { "a", "b" }, original.LinkedAuraIds);
        Assert.Equal(new[] { "a", "b", "c" }, clone.LinkedAuraIds);
        Assert.True(clone.EnableBrowserHotkeys);
        // A null ScriptReferences stays null in the clone rather than becoming an empty object.
        Assert.Null(new WebUIOverlayProperties().Clone().ScriptReferences);
    }

    [Fact]
    public void SerializedTextRoundTripsWithoutLinkedIds()
    {
        var text = Create().ToString();

        Assert.DoesNotContain(nameof(WebUIOverlayProperties.LinkedAuraIds), text);
        Assert.Equal(Create(), JsonConvert.DeserializeObject<WebUIOverlayProperties>(text));
    }

    [Fact]
    public void LinkedIdsAndReplaceIdFollowScriptReferences()
    {
        var properties = Create();
        var empty = new WebUIOverlayProperties();

        properties.ReplaceId("a", "z");
        // ReplaceId on an object without ScriptReferences must not throw, and its linked id lists
        // then read as empty.
        empty.ReplaceId("a", "z");

        Assert.Equal(new[] { "z", "b" }, properties.LinkedAuraIds);
        Assert.Equal(new[] { "f" }, properties.LinkedFolderIds);
        Assert.Empty(empty.LinkedAuraIds);
        Assert.Empty(empty.LinkedFolderIds);
    }
}

/*
 * Checks the game's own rules in process: each test first calls Errors, which points the game data
 * at a fresh temporary folder, resets the engine loop and collects logged errors and exceptions.
 * The reflection test runs every static parameterless bool method of ffUnitTest and fails on a
 * false result or any logged error; the others spend gems and merge powers directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The game's own rules, run in process on the engine's stand-in.</summary>
public class RulesTests
{
    /// <summary>
    /// Call before a test makes game objects, so no test reads another's saved data; the list keeps
    /// filling as the game logs, so read it after the calls.
    /// </summary>
    static List<string> Errors()
    {
        Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "game-rules-" + Guid.NewGuid().ToString("N")));
        EngineLoop.Reset();
        var errors = new List<string>();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
        };
        return errors;
    }

    [Fact]
    public void FfUnitTestChecksAllPassWithoutAnError()
    {
        List<string> errors = Errors();
        MethodInfo[] checks = typeof(ffUnitTest).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(m => m.ReturnType == typeof(bool) && m.GetParameters().Length == 0).ToArray();
        // Guards against the method filter matching nothing, which would let the loop below pass
        // with no checks run.
        Assert.True(checks.Length >= 7);
        foreach (MethodInfo check in checks)
            Assert.True((bool)check.Invoke(null, null), check.Name + ": " + string.Join("; ", errors));
        Assert.Empty(errors);
        Assert.Equal("1M", ((ff)999999).ToString());
    }

    [Fact]
    public void GemsArePaidOnlyWhenAllThere()
    {
        Errors();
        var user = new User { gems = 5 };
        Assert.False(user.Consume(6));
        Assert.Equal(5, user.gems);
        Assert.True(user.Consume(5));
        Assert.Equal(0, user.gems);
    }

    [Fact]
    public void PowersMergeOnlyAtOneLevelAndTypeUnlessAGhost()
    {
        Errors();
        var a = new Power(POWER_TYPE.P_DAMAGES);
        Assert.False(a.IsMergeable(a));
        Assert.False(a.IsMergeable(new Power(POWER_TYPE.P_LIFE)));
        Assert.True(a.IsMergeable(new Power(POWER_TYPE.S_FUSION_GHOST)));
        Assert.True(a.IsMergeable(new Power(POWER_TYPE.P_DAMAGES)));
        Assert.False(a.IsMergeable(new Power(POWER_TYPE.P_DAMAGES) { level = 2 }));
        Assert.False(a.IsMergeable(new Power(POWER_TYPE.S_FUSION_GHOST) { level = 2 }));
    }
}

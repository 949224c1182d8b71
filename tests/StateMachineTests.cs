/*
 * Tests how StateMachine switches screens and delivers events, using two recording screens placed
 * under the started game scene. Each Init, Exit and OnEvent on those screens appends a line to one
 * shared list, and each test compares that list with the calls it expects, in order. Every test
 * calls BuildMachine first, which builds a fresh scene, adds the screens, switches to ScreenA and
 * empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>StateMachine's own rules, on a machine whose children are two recording screens.</summary>
public class StateMachineTests
{
    static readonly List<string> calls = new List<string>();

    public class ScreenA : Recording { }
    public class ScreenB : Recording { }

    public class Recording : StateProcess
    {
        /// <summary>
        /// Init records the extra, the previous state's name and whether startTime already equals
        /// Time.time, which shows that all three are set before Init runs.
        /// </summary>
        public override void Init() { calls.Add(GetType().Name + ".Init " + extra + " " + previousState?.Name + " " + (startTime == Time.time)); }
        public override void Exit() { calls.Add(GetType().Name + ".Exit"); }
        void OnEvent(PWEvent e) { calls.Add(GetType().Name + ".OnEvent " + e.param1); }
    }

    /// <summary>The game's scene, started, with the two recording screens beside the game's own.</summary>
    static void BuildMachine()
    {
        // Each build gets a new directory name, so the tests never share game data.
        Environment.SetEnvironmentVariable("GAME_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));
        EngineLoop.Reset();
        Scene.Build();
        EngineLoop.RunFrame();
        // One frame after the scene is built, the machine has opened StateMenu.
        Assert.Equal(typeof(StateMenu), StateMachine.state);
        foreach (Type type in new[] { typeof(ScreenA), typeof(ScreenB) })
        {
            GameObject screen = new GameObject(type.Name);
            screen.SetActive(false);
            screen.transform.SetParent(StateMachine.instance.transform);
            screen.AddComponent(type);
        }
        StateMachine.SetState(typeof(ScreenA));
        // Clearing here drops ScreenA.Init from the switch above, so a test sees only the calls it
        // causes.
        calls.Clear();
    }

    [Fact]
    public void SetStateExitsTheOldScreenBeforeTheNewOneGetsItsExtrasAndInit()
    {
        BuildMachine();
        EngineLoop.RunFrame();
        StateMachine.SetState(typeof(ScreenB), "extra");
        Assert.Equal(new[] { "ScreenA.Exit", "ScreenB.Init extra ScreenA True" }, calls);
        Assert.False(StateMachine.GetProcess<ScreenB>() == null);
        Assert.Null(StateMachine.GetProcess<ScreenA>());
    }

    [Fact]
    public void EventsReachOnlyTheActiveScreenOneAFrameOldestFirst()
    {
        BuildMachine();
        // Both events are queued before any frame runs, and each frame delivers one of them,
        // oldest first.
        StateMachine.SendEvent("OnEvent", true, 1);
        StateMachine.SendEvent("OnEvent", true, 2);
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "ScreenA.OnEvent 1" }, calls);
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "ScreenA.OnEvent 1", "ScreenA.OnEvent 2" }, calls);
    }

    [Fact]
    public void AnUnknownStateNameChangesNothing()
    {
        BuildMachine();
        // An unknown name neither exits ScreenA nor sets a new state.
        StateMachine.instance.SetNextState("NoSuchState");
        Assert.Empty(calls);
        Assert.Equal(typeof(ScreenA), StateMachine.state);
    }
}

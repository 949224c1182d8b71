using System;
using UnityEngine;

public static partial class Scene
{
    /// <summary>The inspector values of the services' jobs.</summary>
    static void WireServices()
    {
        // What the player types in the menu's mail sign-in dialog (the start has no typing command):
        // settings GAME_MAIL and GAME_PASSWORD.
        StateMenu menu = Find<StateMenu>();
        menu.inputFieldMail.text = Environment.GetEnvironmentVariable("GAME_MAIL") ?? "";
        menu.inputFieldPassword.text = Environment.GetEnvironmentVariable("GAME_PASSWORD") ?? "";
    }
}

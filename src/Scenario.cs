using System;

/// <summary>
/// What the monster creation flow carries from screen to screen: where it started, the monster
/// being made or edited, and the photo files in the cache folder.
/// </summary>
public class Scenario
{
    public static readonly Scenario instance = new Scenario();

    public Type previousState;
    public DYM_Monster monster;
    public string filenameOriginal;
    public string filenameCropped;
    public string filenameFinal;

    public void Clear()
    {
        previousState = null;
        monster = null;
        filenameOriginal = null;
        filenameCropped = null;
        filenameFinal = null;
    }
}

// Stand-in for the SimpleJSON library namespace: the game imports it (UpgradeMenuAttributes.cs,
// UpgradeMenuController.cs) and uses nothing from it, so this placeholder type only lets the using compile.
namespace SimpleJSON
{
    static class Placeholder { }
}

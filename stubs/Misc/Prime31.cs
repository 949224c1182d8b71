// Stand-in for the Prime31 plugin namespace: the game imports it (AndroidNative.cs) and uses nothing
// from it, so this placeholder type only lets the using directive compile.
namespace Prime31
{
    static class Placeholder { }
}

/*
 * Carries a method name, a success flag and two untyped parameters.
 */
using UnityEngine;

public class PWEvent
{
    public string method = null;
    public bool success = false;
    public object param1 = null;
    public object param2 = null;
}

// Stand-in for the native Android helper plugin (AndroidNativeFunctions): a toast is written to the log.
using UnityEngine;

public static class AndroidNativeFunctions
{
    public static void ShowToast(string message)
    {
        Debug.Log("Toast: " + message);
    }
}

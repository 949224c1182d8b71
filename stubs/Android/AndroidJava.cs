// Stand-in for UnityEngine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaException) and
// the Android activity behind it: "com.unity3d.player.UnityPlayer".currentActivity answers the game's
// native calls. Permissions are answered as granted; pickImage answers on a later frame with a message
// to the callback object (setCallbackObject): onPickImageSucceed with the file named by the setting
// GAME_PICK_IMAGE, or onPickImageFailed without one. Other Java objects are created empty: calling a
// method on them throws, as a missing Java method would.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject
    {
        static AndroidJavaObject activity;
        static string callbackObject;

        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                if (activity == null) activity = new AndroidJavaObject("android.app.Activity");
                return (FieldType)(object)activity;
            }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field " + fieldName + " in " + className);
        }

        object Invoke(string methodName, object[] args)
        {
            if (this != activity)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + methodName + " in " + className);
            switch (methodName)
            {
                case "setCallbackObject":
                    callbackObject = (string)args[0];
                    return null;
                case "authorizePushPermission":
                case "autorizeCameraPermissions":
                case "autorizeStoragePermissions":
                case "checkCameraPermissions":
                case "checkStoragePermissions":
                    Debug.Log("Android: " + methodName + " granted");
                    return true;
                case "pickImage":
                    string file = Environment.GetEnvironmentVariable("GAME_PICK_IMAGE");
                    StandInRunner.Later(() => {
                        GameObject receiver = GameObject.Find(callbackObject);
                        if (receiver == null) return;
                        if (!string.IsNullOrEmpty(file) && File.Exists(file))
                            receiver.SendMessage("onPickImageSucceed", Path.GetFullPath(file));
                        else
                            receiver.SendMessage("onPickImageFailed");
                    });
                    return true;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no method " + methodName + " in the activity");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

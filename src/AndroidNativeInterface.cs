/*
 * Connects Unity to the current Android activity through JNI: outbound methods ask the activity to
 * check or request camera, storage and push permissions and to pick an image, and the on-prefixed
 * methods handle the results. Awake makes this component the singleton, passes the callback object
 * name "Interfaces" to the activity, and creates a DYMNativeClass Java object. Each outbound call
 * first goes through CheckJNIInit, which caches the UnityPlayer class and its currentActivity in
 * static fields. Granted permissions and picked images are handed to the running StateTakePhoto
 * process, and failures become dialogs.
 */
using UnityEngine;
using Firebase.Analytics;
using System.IO;
public class AndroidNativeInterface : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recent Awake wins if more than one instance exists.
    /// </summary>
    static AndroidNativeInterface _instance = null;
    public static AndroidNativeInterface instance {
        get {
            // Only logs; callers reached before Awake still get null back.
            if (_instance == null)
                Debug.LogError("uninitialized instance");
            return _instance;
        }
    }

    /// <summary>
    /// Fixed at false, so the debug logs in the callbacks never print.
    /// </summary>
    bool debug = false;
    AndroidJavaObject javaClass;
    public void Awake() {
        _instance = this;
        // In the Windows editor CheckJNIInit returns false, so nothing is sent to Java there.
        SetCallbackObject("Interfaces");
        javaClass = new AndroidJavaObject("com.cysania.dymlibrary.DYMNativeClass");
    }

    static AndroidJavaClass _activityClass;
    static AndroidJavaObject _activityObject;

    static void SetCallbackObject(string objectName)
    {
        if (!CheckJNIInit()) return;
        _activityObject.Call("setCallbackObject", objectName);
    }

    /// <summary>
    /// Returns false only in the Windows editor; on every other platform it fills the two static
    /// fields on first use and returns true, and later calls reuse the cached objects.
    /// </summary>
    static bool CheckJNIInit()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            return false;
        }
        if (_activityClass == null)
        {
            _activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        }
        if (_activityObject == null)
        {
            _activityObject = _activityClass.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return true;
    }

    /// <summary>
    /// Returns false without calling Java when CheckJNIInit fails; otherwise returns the activity's
    /// answer.
    /// </summary>
    public bool AutorizePushPermissions(bool requestPermission) {
        if (!CheckJNIInit()) return false;
        return _activityObject.Call<bool>("authorizePushPermission", requestPermission);
    }

    public bool AutorizeCameraPermissions()
    {
        if (!CheckJNIInit()) return false;
        return _activityObject.Call<bool>("autorizeCameraPermissions");
    }

    public bool AutorizeStoragePermissions()
    {
        if (!CheckJNIInit()) return false;
        return _activityObject.Call<bool>("autorizeStoragePermissions");
    }

    public bool CheckCameraPermissions()
    {
        if (!CheckJNIInit()) return false;
        return _activityObject.Call<bool>("checkCameraPermissions");
    }

    public bool CheckStoragePermissions()
    {
        if (!CheckJNIInit()) return false;
        return _activityObject.Call<bool>("checkStoragePermissions");
    }

    public void PickImage()
    {
        if (!CheckJNIInit()) return;
        _activityObject.Call<bool>("pickImage");
    }

    /// <summary>
    /// A null or unknown code falls to the default denial dialog; "CAM" and "STORAGE" do nothing if
    /// no StateTakePhoto process is found.
    /// </summary>
    public void onPermission(string result)
    {
        switch (result) {
            case "CAM":
                StateTakePhoto processCam = StateMachine.GetProcess<StateTakePhoto>();
                if (processCam == null) return;
                processCam.ReloadCamera();
                break;
            case "NO_CAM":
                DYM_Dialog.SendLater(Local.Get("Camera Permissions access denied"));
                break;
            case "STORAGE":
                StateTakePhoto processStorage = StateMachine.GetProcess<StateTakePhoto>();
                if (processStorage == null) return;
                processStorage.OnClickBrowse();
                break;
            case "NO_STORAGE":
                DYM_Dialog.SendLater(Local.Get("Storage access denied"));
                break;
            default:
                DYM_Dialog.SendLater(Local.Get("Permissions access denied"));
                break;
        }
    }

    public void onPickImageFailed()
    {
        DYM_Dialog.SendLater(Local.Get("Cannot get image"));
    }

    public void onPickImageSucceed(string filePath)
    {
        if (debug) Debug.Log("onCropSucceed: " + filePath);
        string extension = Path.GetExtension(filePath);
        // The third argument allows overwriting, so "/x/img.jpg" always becomes cacheDirectory +
        // "photo.jpg". The copy happens even when no StateTakePhoto is running.
        File.Copy(filePath, Data.cacheDirectory + "photo" + extension, true);
        StateTakePhoto process = StateMachine.GetProcess<StateTakePhoto>();
        if (process == null) return;
        // Passes only the file name relative to the cache directory, not the full path.
        process.OnPickImage("photo" + extension);
    }

    public void onPhotoFailed()
    {
        if (debug) Debug.Log("onPhotoFailed");
    }
}

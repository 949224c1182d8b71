using UnityEngine;

#if UNITY_ANDROID
using Prime31;
#endif

public class DeviceInfo
{
	public string CODENAME;
	public string INCREMENTAL;
	public string RELEASE;
	public int SDK;
}

public class PackageInfo
{
	public long firstInstallTime;
	public long lastUpdateTime;
	public string packageName;
	public int versionCode;
	public string versionName;
}

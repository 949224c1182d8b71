/// <summary>
/// Values that the remote config gives the game. No remote config is fetched, so these defaults stand.
/// </summary>
public class FirebaseRemoteConfigInterface
{
    /// <summary>
    /// Seconds between two downloads of the friends' scores.
    /// </summary>
    public static float leaderboardDelay = 600f;
}

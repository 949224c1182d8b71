// Stand-in for Firebase Analytics (Firebase.Analytics): events, user properties and screens are not
// sent to any service; each one is written to the log.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventLogin = "login";
        public const string EventUnlockAchievement = "unlock_achievement";
        public const string EventViewItem = "view_item";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string EventPostScore = "post_score";
        public const string ParameterSource = "source";
        public const string ParameterAchievementId = "achievement_id";
        public const string ParameterContent = "content";
        public const string ParameterItemName = "item_name";

        /// <summary>
        /// Only single string and long parameter overloads exist here; the SDK also takes a double
        /// value, an array of Parameter, or no parameter at all.
        /// </summary>
        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Write(name, parameterName, "\"" + parameterValue + "\"");
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            Write(name, parameterName, parameterValue.ToString());
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("Analytics: user property " + name + " = \"" + property + "\"");
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log("Analytics: screen " + screenName + " (" + screenClass + ")");
        }

        static void Write(string name, string parameterName, string value)
        {
            Debug.Log("Analytics: event " + name + " {" + parameterName + ": " + value + "}");
        }
    }
}

/*
 * Credits gems for a completed store purchase. The product ID selects a gem amount, the user is
 * credited, an analytics purchase event is logged unless Game.debug is set, both local and online
 * saves are flagged, and the gem display in the play state is refreshed.
 */
using Firebase.Analytics;
using UnityEngine;

public class PurchaseService : MonoBehaviour
{
    public static PurchaseService instance;

    private const string PURCHASE_GEMS_1 = "gems_1";
    private const string PURCHASE_GEMS_5 = "gems_5";
    private const string PURCHASE_GEMS_100 = "gems_100";
    private const string PURCHASE_GEMS_1000 = "gems_1000";
    private const string PURCHASE_GEMS_10000 = "gems_10000";

    private void Awake()
    {
        instance = this;
    }
    public void OnClickPurchase(string purchaseID)
    {
        int gems = 0;
        // An ID that matches no case is only logged and leaves gems at 0; the steps after the
        // switch still run.
        switch (purchaseID)
        {

            case PURCHASE_GEMS_5:
                gems = 5;
                break;

            case PURCHASE_GEMS_100:
                gems = 100;
                break;

            case PURCHASE_GEMS_1000:
                gems = 1000;
                break;

            case PURCHASE_GEMS_10000:
                gems = 10000;
                break;

            default:
                Debug.Log("Unknown purchase ID : " + purchaseID);
                break;
        }

        Data.user.Earn(gems);
        if (!Game.debug)
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase,
            FirebaseAnalytics.ParameterItemName, purchaseID);
        }

        // Both flags are set so the new balance is saved locally and online.
        Data.user.onlineSaveRequest = true;
        Data.user.localSaveRequest = true;
        
        // The null-conditional call skips the refresh when no play state is returned.
        StatePlay state = StateMachine.GetProcess<StatePlay>();
        state?.upgradeMenuController.RefreshGems(true);
    }

    public void OnClickPurchaseFailed(string purchaseID)
    {
        DYM_Dialog.Send("Failed to purchase", DYM_Dialog.TYPE.MESSAGE);
    }
}

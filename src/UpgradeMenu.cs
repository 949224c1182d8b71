/*
 * Base for the upgrade tabs: Init stores the controller and its player, which RefreshStat relies
 * on, and the controller calls Close when switching away.
 */
using UnityEngine;

public abstract class UpgradeMenu : MonoBehaviour {
    public UpgradeMenuController upgradeMenuController;
    protected Player player;
    public Vector3 initialPosition = Vector3.zero;

    public virtual void Init(UpgradeMenuController upgradeMenuController) {
        // Zero means not yet captured, so only the first Init records the scene position.
        if (initialPosition == Vector3.zero) {
            initialPosition = this.transform.position;
        }
        this.upgradeMenuController = upgradeMenuController;
        this.player = upgradeMenuController.player;
    }

    public virtual void Close() { }

    abstract public void Refresh();

    public void RefreshStat() {
        upgradeMenuController.statSection.Refresh(player);
    }
}

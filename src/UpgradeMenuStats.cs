/*
 * A stats menu that only runs the base setup and refreshes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeMenuStats : UpgradeMenu {

   public override void Init(UpgradeMenuController upgradeMenuController) {
      base.Init(upgradeMenuController);
   }

   public override void Refresh() {

   }
}

/*
 * Holds the texts, icon, button and product id for one in-app purchase entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseObjectCard : MonoBehaviour {
	private UpgradeMenuShop upgradeMenuShop;
	public string iapProduct;
	public Text textTitle;
	public Text textDescription;
	public Text textPrice;
	public RawImage imageIcon;
    public Button purchaseButton;
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One daily offer of the shop: the item's card under rt_imageIcon, its name, description and price
/// in gems. Buying goes through UpgradeMenuShop.PurchaseDailyOffer.
/// </summary>
public class DailySpecialOfferUI : MonoBehaviour
{
	public RectTransform rt_imageIcon;

	public Text textTitle;

	public Text textDescription;

	public Text textPrice;

	private Item item;

	private UpgradeMenuShop upgradeMenuShop;

	public void Set(Item item, UpgradeMenuShop upgradeMenuShop)
	{
		this.item = item;
		this.upgradeMenuShop = upgradeMenuShop;
		this.textTitle.text = item.GetName();
		this.textDescription.text = item.GetDescription();
		this.textPrice.text = item.GetPrice().ToString();
		if (item is Power)
		{
			PowerCard powerCard = UnityEngine.Object.Instantiate<PowerCard>(upgradeMenuShop.powerCardPrefab, this.rt_imageIcon);
			powerCard.Set(item as Power);
		}
		else if (item is Equipment)
		{
			EquipmentCard equipmentCard = UnityEngine.Object.Instantiate<EquipmentCard>(upgradeMenuShop.equipmentCardPrefab, this.rt_imageIcon);
			equipmentCard.Set(item as Equipment);
		}
	}

	public void OnClick_Buy()
	{
		this.upgradeMenuShop.PurchaseDailyOffer(this.item);
	}
}

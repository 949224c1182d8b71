/*
 * Snapshots an item's gem price, name and description at construction, so later changes to the
 * item are not picked up.
 */
using System;

[Serializable]
public class DailySpecialOffer{

	public Item dailyOfferItem;
	public int priceGems;

	public string title;
	public string description;

	public DailySpecialOffer( Item dailyOfferItem ){
		this.dailyOfferItem = dailyOfferItem;
		this.priceGems = dailyOfferItem.GetPrice();
		this.title = dailyOfferItem.GetName();
		this.description = dailyOfferItem.GetDescription();
	}
}

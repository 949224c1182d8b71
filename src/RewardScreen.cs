/*
 * Shows newly won items as face-down cards over a background and reveals them on tap. ShowReward
 * adds a card, Update turns each tap into either reveal-all or close, and Close destroys the
 * cards. A separate storage badge shows how many cards wait in storage. Clicking it moves them
 * into the decks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RewardScreen : MonoBehaviour {
	public GameObject background;
	public RectTransform parent;
	public EquipmentCard equipmentCardPrefab;
	public PowerCard powerCardPrefab;
	public ContentSizeFitter contentSizeFitter;
	public GameObject gameObjectStorage;
	public Text textStorageEquipments;
	public Text textStoragePowers;
	public ParticleSystem particleSystemStorage;

	private List<ItemCard> itemsList = new List<ItemCard>();
	private const int LINES_MAX = 4;
	/// <summary>
	/// Taps are ignored until this time, which is half a second after the latest card appeared.
	/// </summary>
	private float timeReady;
	private float posy;

	private void Start() {
		background.SetActive(false);
		gameObjectStorage.SetActive(false);
	}

	public void ShowReward(Item newItem) {
		RefreshStorage();
		DYM_Monster monster = Player.currentPlayer.monster;
		// Check deck not full
		if (newItem is Power && monster.powerDeck.Count >= monster.maxPowers)
			return;
		if (newItem is Equipment && monster.equipmentDeck.Count >= monster.maxEquipments)
			return;

		background.SetActive(true);
		timeReady = Time.time + 0.5f;

		ItemCard itemCard = null;
		if (newItem is Equipment) {
			EquipmentCard equipmentCard = Instantiate(equipmentCardPrefab, parent);
			equipmentCard.Set(newItem as Equipment);
			itemCard = equipmentCard;
		} else if (newItem is Power) {
			PowerCard powerCard = Instantiate(powerCardPrefab, parent);
			powerCard.Set(newItem as Power);
			itemCard = powerCard;
		}
		itemsList.Add(itemCard);
		itemCard.reverse = true;
		itemCard.Refresh();
		iTween.PunchScale(itemCard.gameObject, Vector3.one, 0.5f);
		// Beyond 10 cards the layout grows with its content; otherwise the height is fixed at 960.
		if (itemsList.Count > 10) {
			contentSizeFitter.enabled = true;
		} else {
			contentSizeFitter.enabled = false;
			parent.sizeDelta = new Vector2(parent.sizeDelta.x, 960);
		}
	}

	private void Update() {
		if (!background.activeInHierarchy)
			return;

		if (timeReady > Time.time)
			return;

		// Player click
		if (InputInterface.ClicDown()) {
			// The press height is stored so a tap can be told apart from a drag.
			posy = InputInterface.position().y;
		}
		if (InputInterface.ClicUp()) {
			// A tap means less than 50 pixels of vertical travel. The first tap flips every
			// face-down card, and the next tap closes the screen.
			if (Mathf.Abs(InputInterface.position().y - posy) < 50) {
				bool spread = true;
				foreach (ItemCard itemCard in itemsList) {
					if (itemCard.reverse) {
						spread = false;
						itemCard.reverse = false;
						itemCard.Refresh();
						iTween.PunchScale(itemCard.gameObject, Vector3.left, 0.5f);
					}
				}

				// All cards already revealed -> quit
				if (spread) {
					Close();
				}
			}
		}
	}

	public void Close() {
		background.SetActive(false);
		foreach (ItemCard itemCard in itemsList) {
			Destroy(itemCard.gameObject);
		}
		// The list is cleared so the next reward starts a new set of cards.
		itemsList.Clear();
	}

	public void RefreshStorage() {
		// The storage badge is hidden when no cards are stored.
		int nbCards = Player.currentPlayer.monster.GetNbStorageCards();
		if (nbCards <= 0) {
			gameObjectStorage.SetActive(false);
		} else {
			gameObjectStorage.SetActive(true);
			// Compares the counts on screen with the new ones, so the particles play only when a
			// count has changed.
			if (textStorageEquipments.text != Player.currentPlayer.monster.storageEquipmentDeck.Count.ToString()
				|| textStoragePowers.text != Player.currentPlayer.monster.storagePowerDeck.Count.ToString()
			) {
				particleSystemStorage.time = 0.0f;
				particleSystemStorage.Play();
			}
			textStorageEquipments.text = Player.currentPlayer.monster.storageEquipmentDeck.Count.ToString();
			textStoragePowers.text = Player.currentPlayer.monster.storagePowerDeck.Count.ToString();
		}
	}

	public void OnClickStorage() {
		gameObjectStorage.transform.localScale = Vector3.one;
		iTween.PunchScale(gameObjectStorage, Vector3.one, 0.5f);
		// If the release fails, the cards stay in storage and a message dialog asks the player to
		// buy more slots.
		if (Player.currentPlayer.monster.ReleaseStorageCards() == true) {
			RefreshStorage();
		}
		else
			DYM_Dialog.Send(Local.Get("Not enough place in decks. Please buy more slots."), DYM_Dialog.TYPE.MESSAGE);
	}
}

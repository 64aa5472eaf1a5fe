/*
 * Builds the customization shop for skins, weapons and trails from prefab lists whose names carry
 * "name.price", reads and writes ownership through PlayerDataManager.playerData, and applies the
 * chosen item to the live player with level-based perks. Init fills the three containers once,
 * creates the unlock effects and sorts the shared price list. Selecting a unit routes to
 * OnToggleCustomizationUnit, which swaps mesh, material or trail and sets static multipliers.
 * OnClickUnlock spends fragments and records ownership, and OnClickOk commits owned selections as
 * current sets. The effect objects are created in Init, reached through OnActivate, so that must
 * run before the unlock and toggle effect code.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.UI;

public class CustomizationUI : SlideInOutUI
{
	public float MaterialDissolveOutTime = 0.25f;
	public float MaterialDissolveInTime = 0.25f;
	public List<UIPanel> Panels = new List<UIPanel>();
	public List<GameObject> PlayerSkins = new List<GameObject>();
	public List<GameObject> Weapons = new List<GameObject>();
	public List<GameObject> Trails = new List<GameObject>();
	public List<Sprite> PlayerSkinsThumbnails = new List<Sprite>();
	public List<Sprite> WeaponThumbnails = new List<Sprite>();
	public List<Sprite> TrailThumbnails = new List<Sprite>();

	public GameObject SetPrefab;

	public Text CurrentOrbs;
	public GameObject NotEnoughOrbsText;
	public GameObject UnlockEffectHolder;

	public ToggleGroup CustomizationTabs;
	public GameObject PlayerSkinContainer;
	public GameObject WeaponContainer;
	public GameObject TrailContainer;

	public ECustomizationType CurrentCustomizationTab = ECustomizationType.Skin;

	public Transform SkinPerks;
	public Transform WeaponPerks;
	public Transform TrailPerks;

	/// <summary>
	/// Entries of (type, (item name, price)) for each non-default item not yet owned, appended by
	/// PopulateContainer; Init then sorts it by ascending price and trims it. Being static, it is
	/// shared by every instance.
	/// </summary>
	public static List<KeyValuePair<ECustomizationType, KeyValuePair<string, float>>> PriceCollection = new List<KeyValuePair<ECustomizationType, KeyValuePair<string, float>>>();

	/// <summary>
	/// Sorted copy of PriceCollection, taken through Utilities.Clone before Init trims the public
	/// list.
	/// </summary>
	private static List<KeyValuePair<ECustomizationType, KeyValuePair<string, float>>> PriceCollectionPrivate = new List<KeyValuePair<ECustomizationType, KeyValuePair<string, float>>>();

	/// <summary>
	/// Guards Init so the containers are not rebuilt and PriceCollection does not receive the same
	/// unowned items a second time.
	/// </summary>
	private bool isInit = false;
	/// <summary>
	/// Records whether the last toggled unit was owned, so ToggleUnlockedParticleSystem knows
	/// whether to restart the unlocked effect.
	/// </summary>
	private bool wasPlaying = false;

	private GameObject UnlockEffect;
	private GameObject UnlockedEffect;

	public void Init()
	{
		if (isInit) { return; }

		// Both effects are parented to the holder, turned -90 degrees on X and hidden until a
		// purchase or owned selection shows them.
		if (UnlockedEffect == null) { UnlockedEffect = Instantiate(GenericSingleton<Config>.Instance.UnlockedVfx, UnlockEffectHolder.transform); UnlockedEffect.transform.rotation = Quaternion.Euler(-90, 0, 0); UnlockedEffect.Deactivate(); }
		if (UnlockEffect == null) { UnlockEffect = Instantiate(GenericSingleton<Config>.Instance.UnlockVfx, UnlockEffectHolder.transform); UnlockEffect.transform.rotation = Quaternion.Euler(-90, 0, 0); UnlockEffect.Deactivate(); }

		// Null entries are dropped so the name-based Find lookups in OnToggleCustomizationUnit
		// only see real prefabs.
		PlayerSkins = PlayerSkins.Where(x => x != null).ToList();
		Weapons = Weapons.Where(x => x != null).ToList();
		Trails = Trails.Where(x => x != null).ToList();

		PlayerSkinsThumbnails = PlayerSkinsThumbnails.Where(x => x != null).ToList();
		WeaponThumbnails = WeaponThumbnails.Where(x => x != null).ToList();
		TrailThumbnails = TrailThumbnails.Where(x => x != null).ToList();

		PopulateContainer(PlayerSkinContainer, PlayerSkins, PlayerSkinsThumbnails, ECustomizationType.Skin, PlayerDataManager.playerData.Skins);
		PopulateContainer(WeaponContainer, Weapons, WeaponThumbnails, ECustomizationType.Weapon, PlayerDataManager.playerData.Weapons);
		PopulateContainer(TrailContainer, Trails, TrailThumbnails, ECustomizationType.Trail, PlayerDataManager.playerData.Trails);

		isInit = true;

		// Example: prices 300, 100 and 200 sort to 100, 200, 300; with one PurchasableItems entry
		// the 100 entry is removed, leaving 200 and 300. The count check stops RemoveRange from
		// throwing when the list is shorter than the item count.
		PriceCollection = PriceCollection.OrderBy(x => x.Value.Value).ToList();
		PriceCollectionPrivate = Utilities.Clone(PriceCollection);
		if (PriceCollectionPrivate.Count >= PlayerDataManager.playerData.PurchasableItems.Count)
		{
			PriceCollection.RemoveRange(0, PlayerDataManager.playerData.PurchasableItems.Count);
		}

		PlayerDataManager.SavePlayerData();
	}

	public void SetOrbs()
	{
		CurrentOrbs.SetText(PlayerDataManager.playerData.TotalFragments);
	}

	/// <summary>
	/// Walks every child of every panel, and for a unit whose object name equals the saved current
	/// set of its type calls OnToggle(true) to reapply it. Each child needs a
	/// CustomizationPrefabUnit, or customUnit is null at the switch.
	/// </summary>
	private void ActivateCurrentSets()
	{
		foreach (UIPanel uiPanel in Panels)
		{
			foreach (Transform t in uiPanel.transform)
			{
				CustomizationPrefabUnit customUnit = t.GetComponent<CustomizationPrefabUnit>();
				switch (customUnit.CusType)
				{
					case ECustomizationType.Skin:
						{
							if (string.Equals(customUnit.gameObject.name, PlayerDataManager.playerData.Skins.CurrentSet))
							{
								t.GetComponent<CustomizationPrefabUnit>().OnToggle(true);
							}
						}
						break;

					case ECustomizationType.Weapon:
						{
							if (string.Equals(customUnit.gameObject.name, PlayerDataManager.playerData.Weapons.CurrentSet))
							{
								t.GetComponent<CustomizationPrefabUnit>().OnToggle(true);
							}
						}
						break;

					case ECustomizationType.Trail:
						{
							if (string.Equals(customUnit.gameObject.name, PlayerDataManager.playerData.Trails.CurrentSet))
							{
								t.GetComponent<CustomizationPrefabUnit>().OnToggle(true);
							}
						}
						break;
				}
			}
		}
	}

	/// <summary>
	/// Precondition: each prefab name holds a dot followed by a number float.Parse accepts. For
	/// example, "Blade.150" gives item "Blade" and price 150. A name without a dot fails at
	/// words[1].
	/// </summary>
	private void PopulateContainer(GameObject container, List<GameObject> data, List<Sprite> thumbnails, ECustomizationType type, CustomizationData custData)
	{
		container.DestroyChildren();

		data = data.Where(x => x != null).ToList();
		thumbnails = thumbnails.Where(x => x != null).ToList();

		for (int i = 0; i < data.Count; i++)
		{
			GameObject go = container.AddChild(SetPrefab);
			CustomizationPrefabUnit customUnit = go.GetComponent<CustomizationPrefabUnit>();

			string[] words = data[i].name.Split('.');

			string itemName = words[0];
			float itemPrice = float.Parse(words[1]);

			bool isOn = (itemName == custData.CurrentSet);
			bool isUnlocked = custData.OwnedSets.Contains(itemName);

			if (thumbnails.Any())
			{
				// The first sprite whose name contains the item name is used, so thumbnail order
				// decides between sprites that both contain it.
				customUnit.ThumbnailImage.SetImage(thumbnails.Find(x => x.name.Contains(itemName)));

				if (!isUnlocked)
				{
					// A zero-duration fade sets unowned thumbnails to half alpha at once.
					customUnit.ThumbnailImage.DOFade(0.5f, 0);
				}
			}

			// The bare item name becomes the object name, and the rest of the class matches by it:
			// OwnedSets, CurrentSet, PurchasableItems and the prefab lookups.
			go.name = itemName;

			// Index 0 keeps its default UnlockPrice and never enters PriceCollection, even when it
			// is not owned.
			if (i != 0) //every item but the first (default) one has a price
			{
				customUnit.UnlockPrice = itemPrice;

				if (!isUnlocked)
				{
					PriceCollection.Add(new KeyValuePair<ECustomizationType, KeyValuePair<string, float>>(type, new KeyValuePair<string, float>(itemName, customUnit.UnlockPrice)));
				}
			}

			customUnit.CusType = type;

			ToggleGroup toggleGroup = container.GetComponent<ToggleGroup>();
			Toggle toggle = customUnit.gameObject.GetComponent<Toggle>();
			toggle.group = toggleGroup;
			toggle.isOn = isOn;

			// An active UnlockedState is what OnClickOk and OnClickUnlock treat as ownership of
			// the unit.
			customUnit.UnlockedState.SetActive(isUnlocked);
		}
	}

	/// <summary>
	/// The int is cast straight to the enum, so tab indices must match ECustomizationType values.
	/// The active toggle of the first active panel is then re-fired; First throws if no panel or
	/// toggle is active.
	/// </summary>
	public void SetCurrentTab(int type)
	{
		CurrentCustomizationTab = (ECustomizationType)type;

		Toggle toggle = Panels.Where(x => x.IsPanelActive)
			   .First().GetComponent<ToggleGroup>()
			   .ActiveToggles().First();
		toggle.GetComponent<CustomizationPrefabUnit>().OnToggle(toggle.isOn);
	}

	/// <summary>
	/// Wraps around the tab children. With three tabs and index 2 active, 3 &gt; 2 selects child 0.
	/// Every child must carry a Toggle.
	/// </summary>
	public void NextPanel()
	{
		Toggle activeToggle = CustomizationTabs.ActiveToggles().First();

		int maxSiblingIndex = CustomizationTabs.transform.childCount;
		int currentSiblingIndex = activeToggle.transform.GetSiblingIndex();

		if (currentSiblingIndex + 1 > maxSiblingIndex - 1)
		{
			CustomizationTabs.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
		}
		else
		{
			CustomizationTabs.transform.GetChild(currentSiblingIndex + 1).GetComponent<Toggle>().isOn = true;
		}
	}

	/// <summary>
	/// From index 0 it wraps to the last child, index childCount - 1.
	/// </summary>
	public void PreviousPanel()
	{
		Toggle activeToggle = CustomizationTabs.ActiveToggles().First();

		int maxSiblingIndex = CustomizationTabs.transform.childCount;
		int currentSiblingIndex = activeToggle.transform.GetSiblingIndex();

		if (currentSiblingIndex - 1 < 0)
		{
			CustomizationTabs.transform.GetChild(maxSiblingIndex - 1).GetComponent<Toggle>().isOn = true;
		}
		else
		{
			CustomizationTabs.transform.GetChild(currentSiblingIndex - 1).GetComponent<Toggle>().isOn = true;
		}
	}

	/// <summary>
	/// Calls Init, then marks every PurchasableItems entry true. KeyValuePair cannot be changed in
	/// place, so each entry is rebuilt with its key and saved.
	/// </summary>
	public void OnActivate()
	{
		MMVibrationManager.Haptic(HapticTypes.Selection);

		CurrentOrbs.SetText(PlayerDataManager.playerData.TotalFragments);

		Init();

		for (int i = 0; i < PlayerDataManager.playerData.PurchasableItems.Count; i++)
		{
			PlayerDataManager.playerData.PurchasableItems[i] = new KeyValuePair<string, bool>(PlayerDataManager.playerData.PurchasableItems[i].Key, true);
		}
		PlayerDataManager.SavePlayerData();
	}

	/// <summary>
	/// Only owned units become the current set; a previewed locked unit leaves the saved choice
	/// unchanged. ActivateCurrentSets afterwards reapplies the saved sets, so the player returns to
	/// owned items. activeInHierarchy also depends on the unit's parents being active.
	/// </summary>
	public void OnClickOk()
	{
		MMVibrationManager.Haptic(HapticTypes.Selection);

		foreach (UIPanel uiPanel in Panels)
		{
			CustomizationPrefabUnit prefabUnit = uiPanel.GetComponent<ToggleGroup>().ActiveToggles().First().GetComponent<CustomizationPrefabUnit>();

			if (prefabUnit.UnlockedState.activeInHierarchy)
			{	
				switch (prefabUnit.CusType)
				{
					case ECustomizationType.Skin:
						PlayerDataManager.playerData.Skins.CurrentSet = prefabUnit.gameObject.name;
						break;
					case ECustomizationType.Weapon:
						PlayerDataManager.playerData.Weapons.CurrentSet = prefabUnit.gameObject.name;
						break;
					case ECustomizationType.Trail:
						PlayerDataManager.playerData.Trails.CurrentSet = prefabUnit.gameObject.name;
						break;
				}
			}

			PlayerDataManager.SavePlayerData();
		}

		ActivateCurrentSets();
		GenericSingleton<LaserSharpAchievementManager>.Instance.CheckShopAchievements();
	}

	/// <summary>
	/// Each branch finds the source prefab whose name, before the dot, equals the unit's object
	/// name, so a unit with no matching prefab throws on the result.
	/// </summary>
	public void OnToggleCustomizationUnit(CustomizationPrefabUnit customUnit)
	{
		ECustomizationType customType = customUnit.CusType;

		switch (customType)
		{
			case ECustomizationType.Skin:
				{
					// The mesh comes from the prefab's second child and is swapped at once. The
					// old shared material's shader float is tweened to 1, then the new material is
					// assigned and tweened back to 0.
					SkinnedMeshRenderer skinGo = PlayerSkins.Find(x => string.Equals(x.name.Split('.')[0], customUnit.gameObject.name)).transform.GetChild(1).GetComponent<SkinnedMeshRenderer>();
					GenericSingleton<MainLoop>.Instance.PlayerMesh.sharedMesh = skinGo.sharedMesh;

					var material = GenericSingleton<MainLoop>.Instance.PlayerMesh.sharedMaterial;

					material.DOFloat(1, "Vector1_1FBF2DFF", MaterialDissolveOutTime).OnComplete(delegate
					{
						material = skinGo.sharedMaterial;
						GenericSingleton<MainLoop>.Instance.PlayerMesh.sharedMaterial = material;

						GenericSingleton<MainLoop>.Instance.PlayerMesh.sharedMaterial.DOFloat(0, "Vector1_1FBF2DFF", MaterialDissolveInTime);
					});

					// Level 0, 1 and 2 give 3, 4 and 5 jumps; any other level keeps the previous
					// value. The magnet switch below follows the same rule.
					switch (customUnit.GetLevel())
					{
						case 0:
							GenericSingleton<MainLoop>.Instance.player.MaxNbOfJumps = 3;
							break;

						case 1:
							GenericSingleton<MainLoop>.Instance.player.MaxNbOfJumps = 4;
							break;

						case 2:
							GenericSingleton<MainLoop>.Instance.player.MaxNbOfJumps = 5;
							break;
					}

					switch (customUnit.GetLevel())
					{
						case 0:
							FragmentMagnet.MagnetForceFactor = 1;
							break;

						case 1:
							FragmentMagnet.MagnetForceFactor = 0.25f;
							break;

						case 2:
							FragmentMagnet.MagnetForceFactor = 0.5f;
							break;
					}

					// EnablePerk shows only the perk child whose index equals the level, in each
					// of the two skin perk rows.
					SkinPerks.GetComponent<UIPanel>().ActivatePanel();

					EnablePerk(SkinPerks.GetChild(0), customUnit.GetLevel());
					EnablePerk(SkinPerks.GetChild(1), customUnit.GetLevel());
					break;
				}

			case ECustomizationType.Weapon:
				{
					// Mesh and material are copied from the prefab's MeshFilter and MeshRenderer
					// onto the sword, which keeps its own transform.
					MeshFilter originMesh = Weapons.Find(x => string.Equals(x.name.Split('.')[0], customUnit.gameObject.name)).transform.GetComponent<MeshFilter>();
					MeshRenderer originRenderer = Weapons.Find(x => string.Equals(x.name.Split('.')[0], customUnit.gameObject.name)).transform.GetComponent<MeshRenderer>();

					PlayerManager pM = GenericSingleton<MainLoop>.Instance.player.GetComponent<PlayerManager>();
					pM.playerSword.GetComponent<MeshFilter>().sharedMesh = originMesh.sharedMesh;

					Material material = originRenderer.sharedMaterial;
					pM.playerSword.GetComponent<MeshRenderer>().sharedMaterial = material;

					switch (customUnit.GetLevel())
					{
						case 0:
							Debriable.GeneratedFragmentOnSlashFactor = 1;
							break;

						case 1:
							Debriable.GeneratedFragmentOnSlashFactor = 1.25f;
							break;

						case 2:
							Debriable.GeneratedFragmentOnSlashFactor = 1.5f;
							break;
					}

					WeaponPerks.GetComponent<UIPanel>().ActivatePanel();

					EnablePerk(WeaponPerks.GetChild(0), customUnit.GetLevel());
					break;
				}

			case ECustomizationType.Trail:
				{
					GameObject trail = Trails.Find(x => string.Equals(x.name.Split('.')[0], customUnit.gameObject.name));
					PlayerManager pM = GenericSingleton<MainLoop>.Instance.player.GetComponent<PlayerManager>();
					// Old trail children are destroyed first, so only the newly instantiated trail
					// stays on the player.
					pM.TrailHolder.DestroyChildren();
					Instantiate(trail, pM.TrailHolder.transform);

					switch(customUnit.GetLevel())
                    {
						case 0:
							Bonus.BonusDurationFactor = 1;
							break;

						case 1:
							Bonus.BonusDurationFactor = 1.25f;
							break;

						case 2:
							Bonus.BonusDurationFactor = 1.5f;
							break;
					}

					TrailPerks.GetComponent<UIPanel>().ActivatePanel();

					EnablePerk(TrailPerks.GetChild(0), customUnit.GetLevel());
					break;
				}
		}

		// Owned names from all three types are merged, so the ownership test matches by name
		// across types.
		var usedPowerUps = new List<string>();

		usedPowerUps.AddRange(PlayerDataManager.playerData.Skins.OwnedSets);
		usedPowerUps.AddRange(PlayerDataManager.playerData.Weapons.OwnedSets);
		usedPowerUps.AddRange(PlayerDataManager.playerData.Trails.OwnedSets);

		// The unlocked effect is updated only while this screen is shown or sliding in.
		if (IsPanelActive || IsActivating())
		{
			var unlockedSystem = UnlockedEffect.GetComponent<ParticleSystem>();
			if (usedPowerUps.Contains(customUnit.gameObject.name))
			{
				wasPlaying = true;

				unlockedSystem.gameObject.Activate();
				unlockedSystem.Play();
			}
			else
			{
				wasPlaying = false;

				unlockedSystem.gameObject.Deactivate();
				unlockedSystem.Stop();
			}
		}
	}

	/// <summary>
	/// Checks the active toggle of the active panel against its price. InfiniteOrbs skips both the
	/// check and the charge.
	/// </summary>
	public void OnClickUnlock(GameObject unlockbtn)
	{
		MMVibrationManager.Haptic(HapticTypes.Selection);

		var prefabUnit = Panels.Where(x => x.IsPanelActive)
			.First().GetComponent<ToggleGroup>()
			.ActiveToggles().First()
			.GetComponent<CustomizationPrefabUnit>();

		if (PlayerDataManager.playerData.TotalFragments >= prefabUnit.UnlockPrice || GameLoader.CurrentGameConfig.InfiniteOrbs)
		{
			prefabUnit.UnlockedState.Activate();
			if (!GameLoader.CurrentGameConfig.InfiniteOrbs)
				PlayerDataManager.playerData.TotalFragments -= prefabUnit.UnlockPrice;

			CurrentOrbs.SetText(PlayerDataManager.playerData.TotalFragments);

			prefabUnit.OnToggle(true);

			// Ownership is filed under CurrentCustomizationTab rather than the unit's CusType, so
			// SetCurrentTab must match the visible tab.
			switch (CurrentCustomizationTab)
			{
				case ECustomizationType.Skin:
					PlayerDataManager.playerData.Skins.OwnedSets.Add(prefabUnit.gameObject.name);
					break;
				case ECustomizationType.Weapon:
					PlayerDataManager.playerData.Weapons.OwnedSets.Add(prefabUnit.gameObject.name);
					break;
				case ECustomizationType.Trail:
					PlayerDataManager.playerData.Trails.OwnedSets.Add(prefabUnit.gameObject.name);
					break;
			}

			PlayerDataManager.playerData.PurchasableItems.RemoveAll(x => x.Key == prefabUnit.gameObject.name);

			PlayerDataManager.SavePlayerData();

			UnlockEffect.Activate();

			var vfx = UnlockEffect.GetComponent<ParticleSystem>();
			// Stop before Play restarts the burst from the beginning even if it is still playing.
			vfx.Stop();
			vfx.Play();

			UnlockedEffect.Activate();

			UnlockedEffect.GetComponent<ParticleSystem>().Play();

			print("///////// BUY");

			Firebase.Analytics.FirebaseAnalytics.LogEvent("Item_purchase",
				new Firebase.Analytics.Parameter("Item", prefabUnit.gameObject.name),
				new Firebase.Analytics.Parameter("Price", Mathf.RoundToInt(prefabUnit.UnlockPrice)));

			GenericSingleton<MainLoop>.Instance.OnItemUnlock.Invoke();
		}
		else
		{
			// Repeat taps are ignored while either feedback sequence runs, so shakes do not stack
			// and start from a shifted position.
			if (DOTween.IsTweening("Warning") || DOTween.IsTweening("NegativeAnim"))
			{
				return;
			}

			RectTransform rT = unlockbtn.GetComponent<RectTransform>();
			// Shake: 10 units left, pause, 10 right, pause, back to the start, at 0.05 s per step,
			// 0.25 s in all. The warning shows after 0.1 s for 1 s.
			float pos = rT.anchoredPosition3D.x;

			DOTween.Sequence().
				Append(rT.DOAnchorPosX(pos - 10, 0.05f)).
				AppendInterval(0.05f).
				Append(rT.DOAnchorPosX(pos + 10, 0.05f)).
				AppendInterval(0.05f).
				Append(rT.DOAnchorPosX(pos, 0.05f)).
				SetId("NegativeAnim").Play();

			DOTween.Sequence().
				AppendInterval(0.1f).
				AppendCallback(() => NotEnoughOrbsText.Activate()).
				AppendInterval(1).
				AppendCallback(() => NotEnoughOrbsText.Deactivate()).
				SetId("Warning").Play();
		}
	}

	/// <summary>
	/// Restarts the unlocked effect only if the last toggled unit was owned; it never stops the
	/// effect.
	/// </summary>
	public void ToggleUnlockedParticleSystem()
	{
		var unlockedSystem = UnlockedEffect.GetComponent<ParticleSystem>();
		if (wasPlaying)
		{
			unlockedSystem.gameObject.Activate();
			unlockedSystem.Play();
		}
	}

	/// <summary>
	/// Example: level 1 with three children activates child 1 and hides 0 and 2; a level at or
	/// beyond childCount hides them all.
	/// </summary>
	private void EnablePerk(Transform t, int level)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			if (level == i)
			{
				t.GetChild(i).Activate();
			}
			else
			{
				t.GetChild(i).Deactivate();
			}
		}
	}
}

/*
 * Shows one weapon's upgradable parameters, with their prices, and the account's current upgrade
 * if it is for this weapon. Init reads the weapon state and the account's single upgradingWeapon
 * once and builds every widget from them. A successful upgrade or finish, or the upgrade ending
 * during ManualUpdate, fires "recreate_weapon_update_window" with m_weapon instead of changing
 * widgets in place. While the upgrade runs, ManualUpdate feeds its progress to that parameter's
 * widget and advances the timer and any upgrade effect.
 */
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// weapon upgrade window (shop and progress "upgrade_weapon"): the weapon, one upgrade widget per
// parameter with its cash and coins cost, and the running upgrade with its timer and finish button
//----------------------------------------------------------------------------------------------------
public class Window_WeaponUpgrade : Window
{
	/// <summary>
	/// Matched by index with PARAM_NAMES and _ParamPos, so adding a parameter needs an entry in all
	/// three.
	/// </summary>
	static readonly WeaponState.ParamType[] PARAM_TYPES = new WeaponState.ParamType[]
	{
		WeaponState.ParamType.Damage,
		WeaponState.ParamType.Accuracy,
		WeaponState.ParamType.Range,
		WeaponState.ParamType.Clip
	};

	static readonly string[] PARAM_NAMES = new string[] { "DAMAGE", "HEADSHOT", "RANGE", "CLIP" };

	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonClose;
	public Widget_Shop_Item _WeaponWidget;
	public InspectorPos _WeaponPos;
	public Widget_UpgradeParam _ParamWidget;
	public InspectorPos[] _ParamPos;					// damage, accuracy, range, clip
	public TimeControl.InspectorParams _UpgradeTimer;
	public TextButton.InspectorParams2 _ButtonFinish;
	public MoneyControl.InspectorParams _FinishCost;
	public Image_Animated.InspectorParams _UpgradeEffect;
	public AudioClip _UpgradeSound;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	ShopItemBase m_weapon;
	/// <summary>
	/// Stays EMPTY when Init gets no weapon. Every account lookup here goes through this UID.
	/// </summary>
	UID m_weaponUID = UID.EMPTY;
	Widget_Shop_Item m_weaponWidget;
	Widget_UpgradeParam m_upgradingParam;
	bool m_upgrading;
	float m_upgradeTime;
	TimeControl m_timer;
	Image_Animated m_effect;
	Layer m_layer;

	//----------------------------------------------------------------------------------------------------
	public override void CloseWindow()
	{
		m_layer.FireEvent(new Event("close_weaponUpgrade_window"));
	}

	//----------------------------------------------------------------------------------------------------
	public void Init(ShopItemBase weapon, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null)
			return;

		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("weaponUpgrade_window", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null)
			return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		CreateButton(_ButtonClose, new Event("close_weaponUpgrade_window"), m_layer);

		m_weapon = weapon;
		// Without a weapon, only the background, texts and close button are built.
		if (!weapon)
			return;

		m_weaponUID = weapon.GetItemUID(0);

		m_weaponWidget = InstantiateGui<Widget_Shop_Item>(_WeaponWidget);
		if (m_weaponWidget)
			m_weaponWidget.Init(weapon, Widget_Shop_Item.ViewType.Upgrade, _WeaponPos, m_windowRect, m_layer);

		WeaponState state = dri.App.account.GetWeaponState(m_weaponUID);
		if (!state)
			return;

		Account.CurrentWeaponUpgrade upgrade = dri.App.account.upgradingWeapon;
		// The account holds at most one running upgrade. This window shows it only when it belongs
		// to this weapon.
		m_upgrading = (upgrade != null && upgrade.weaponUID == m_weaponUID);

		for (int i = 0; i < PARAM_TYPES.Length && i < _ParamPos.Length; ++i)
		{
			WeaponState.ParamType type = PARAM_TYPES[i];
			dr.Weapon.Param param = state.GetParam(type);
			// A skipped parameter still uses its index, so every parameter keeps its own position.
			if (param == null || param._UpgradeCount == 0 || !_ParamWidget)
				continue;

			Widget_UpgradeParam widget = InstantiateGui<Widget_UpgradeParam>(_ParamWidget);
			if (!widget)
				continue;

			int index = state.GetCurrentUpgradeIndex(type);

			// The minutes are turned into seconds for GetUpgradeProgress. For example, 5 minutes
			// gives 300.
			if (m_upgrading && upgrade.paramType == type)
			{
				// upgrade time is in minutes (Account.UpgradeWeapon)
				m_upgradeTime = state.GetUpgradeTime(index, type) * 60.0f;
				m_upgradingParam = widget;
				widget.Init(GetUpgradeProgress(upgrade), PARAM_NAMES[i], _ParamPos[i], m_windowRect, m_layer);
			}
			else
			{
				// True when no further upgrade is left. With 3 upgrades, index 2 gives 2 + 1 >= 3,
				// so the parameter counts as fully upgraded.
				bool fullUpgrade = (index + 1 >= param._UpgradeCount);
				Money cashCost = state.GetUpgradeCost(index, type, true);
				Money coinsCost = state.GetUpgradeCost(index, type, false);
				// One Money holds the cash part of the cash price and the coins part of the coins
				// price. Each button's event carries the parameter type.
				widget.Init(new Money(cashCost.cash, coinsCost.coins), PARAM_NAMES[i], fullUpgrade,
					new Event("upgradeCash_weaponUpgradeWindow", type), new Event("upgradeCoins_weaponUpgradeWindow", type),
					_ParamPos[i], m_windowRect, m_layer);
			}
		}

		if (m_upgrading)
		{
			m_timer = CreateTimer(_UpgradeTimer, m_layer);
			if (m_timer != null)
				m_timer.time = upgrade.timeLeft;

			CreateButton(_ButtonFinish, new Event("finish_weaponUpgradeWindow"), m_layer);

			// The finish cost follows the upgrading parameter's current index. Only its coins are
			// shown.
			Money finishCost = state.GetFinishUpgradeCost(state.GetCurrentUpgradeIndex(upgrade.paramType), upgrade.paramType);
			CreateMoney(finishCost.coins, _FinishCost, m_layer);
		}
	}

	//----------------------------------------------------------------------------------------------------
	public void ShowUpgradeEffect()
	{
		if (m_layer == null)
			return;

		// ManualUpdate advances the effect and hides it once it completes.
		m_effect = m_layer.CreateAnimatedImage(_UpgradeEffect, m_windowRect);
		UI.PlaySound(_UpgradeSound);
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualDestroy()
	{
		if (m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}

		base.ManualDestroy();
	}

	//----------------------------------------------------------------------------------------------------
	public override void OnEvent(Event e)
	{
		switch (e.name)
		{
			case "upgradeCash_weaponUpgradeWindow":
			case "upgradeCoins_weaponUpgradeWindow":
				{
					if (!(e.param is WeaponState.ParamType))
						break;

					WeaponState.ParamType type = (WeaponState.ParamType)e.param;
					bool forCash = (e.name == "upgradeCash_weaponUpgradeWindow");

					// On success the account is saved and the window is rebuilt to show the
					// running upgrade.
					if (dri.App.account.UpgradeWeapon(m_weaponUID, type, forCash))
					{
						dri.App.account.Save();
						m_layer.FireEvent(new Event("recreate_weapon_update_window", m_weapon));
						break;
					}

					WeaponState state = dri.App.account.GetWeaponState(m_weaponUID);
					if (!state)
						break;

					Money cost = state.GetUpgradeCost(state.GetCurrentUpgradeIndex(type), type, forCash);
					// When money is short, the dialog matches the chosen currency. Any other
					// failure with enough money shows the in-progress message.
					if (!dri.App.account.money.Enough(cost))
					{
						if (forCash)
							CreateNoEnoughCashDialog();
						else
							CreateNoEnoughCoinsDialog();
					}
					else
					{
						CreateOkDialog("Another upgrade is in progress", "Please wait until it is finished");
					}
				}
				break;

			case "finish_weaponUpgradeWindow":
				// A false answer while an upgrade is still running shows the coins dialog. With no
				// upgrade running, nothing happens.
				if (dri.App.account.FinishWeaponUpgrade())
				{
					dri.App.account.Save();
					m_layer.FireEvent(new Event("recreate_weapon_update_window", m_weapon));
				}
				else if (dri.App.account.upgradingWeapon != null)
				{
					CreateNoEnoughCoinsDialog();
				}
				break;

			default:
				base.OnEvent(e);
				break;
		}
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualUpdate()
	{
		base.ManualUpdate();

		if (m_weaponWidget)
			m_weaponWidget.ManualUpdate();

		if (m_timer != null)
			m_timer.Update();

		if (m_upgrading)
		{
			Account.CurrentWeaponUpgrade upgrade = dri.App.account.upgradingWeapon;
			// The account clears upgradingWeapon when the upgrade ends. Resetting m_upgrading
			// makes the rebuild event fire only once.
			if (upgrade == null)
			{
				// upgrade finished: the screen recreates the window and shows the effect
				m_upgrading = false;
				m_layer.FireEvent(new Event("recreate_weapon_update_window", m_weapon));
			}
			else if (m_upgradingParam)
			{
				m_upgradingParam.SetUpgradeProgress(GetUpgradeProgress(upgrade));
			}
		}

		if (m_effect != null)
		{
			m_effect.ManualUpdate(dri.App.realDeltaTime);
			if (m_effect.complete)
			{
				m_effect.visible = false;
				m_effect = null;
			}
		}
	}

	//----------------------------------------------------------------------------------------------------
	float GetUpgradeProgress(Account.CurrentWeaponUpgrade upgrade)
	{
		// A zero time counts as done, which also keeps the division below from dividing by zero.
		if (m_upgradeTime <= 0.0f)
			return 1.0f;

		// For example, with 300 s in total and 120 s left: 1 - 120/300 = 0.6.
		return 1.0f - (float)upgrade.timeLeft.TotalSeconds / m_upgradeTime;
	}
}

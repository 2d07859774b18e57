/*
 * A reward picker whose cards live on their own Layer1 layer. CreateCards rebuilds that layer from
 * scratch on every state change. m_wonCard holds the state: -1 shows closed cards as buttons, each
 * firing a pick event with its index. From 0 up it shows opened cards, the picked one in the won
 * style, each with its item's icon, plus the won title, the extra-chance button and its cost. An
 * extra chance, bought when coins suffice, clears the items and closes the cards again. Continue
 * and back go to the map.
 */
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// reward screen after a completed daily challenge: the player picks one of the closed cards and wins its
// bonus, the other cards show what was left; an extra chance (coins) closes the cards for another pick
//----------------------------------------------------------------------------------------------------
public class Screen_Reward : Screen
{
	const int EXTRA_CHANCE_COINS = 10;		// price of Account.DailiyChallenge_BuyExtraChance

	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonContinue;
	public TextButton.InspectorParams2 _ButtonExtraChance;
	public MoneyControl.InspectorParams _ExtraChanceCost;
	public DRStyle_Image _CardClosed;
	public DRStyle_Image _CardOpened;
	public DRStyle_Image _CardWon;
	public InspectorPos[] _CardPos;
	public AudioClip _CardSound;
	public StaticText.InspectorParams _WonText;
	public AudioClip _Music;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	ShopItemBase[] m_items;
	int m_wonCard = -1;
	Layer m_layer;
	Layer m_cardsLayer;

	//----------------------------------------------------------------------------------------------------
	protected override bool OnBackButton()
	{
		if (m_layer == null)
			return false;

		m_layer.FireEvent(new Event("screen_map"));
		return true;
	}

	//----------------------------------------------------------------------------------------------------
	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		if (createLayer == null)
			return;

		base.Init(createLayer, destroyLayer, param);

		if (_Music)
			Sound.PlayMusic(_Music, true, Constants.musicCrossfadeDuration);

		m_layer = createLayer("reward_screen", Renderer2D.RenderLayer.Layer0);
		if (m_layer == null)
			return;

		m_layer.CreateImage(_Background);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		m_layer.CreateButton(_ButtonContinue, new Event("screen_map"));

		// One item slot per card position; all stay null until a pick.
		m_items = new ShopItemBase[_CardPos.Length];
		m_wonCard = -1;
		CreateCards();
	}

	//----------------------------------------------------------------------------------------------------
	public override void ManualDestroy()
	{
		if (m_destroyLayer != null)
		{
			if (m_cardsLayer != null)
			{
				m_destroyLayer(m_cardsLayer.name);
				m_cardsLayer = null;
			}

			if (m_layer != null)
			{
				m_destroyLayer(m_layer.name);
				m_layer = null;
			}
		}

		base.ManualDestroy();
	}

	//----------------------------------------------------------------------------------------------------
	public override void OnEvent(Event e)
	{
		switch (e.name)
		{
			case "pick_rewardScreen":
				{
					// Ignores picks once a card is won and any pick whose param is not an int
					// index, so a second tap cannot collect twice.
					if (m_wonCard >= 0 || !(e.param is int))
						break;

					ShopItemBase bonus = dri.App.account.DailyChallenge_CollectBonus();
					// When the account yields no bonus, the cards stay closed and nothing is
					// saved.
					if (!bonus)
						break;

					dri.App.account.Save();

					m_wonCard = (int)e.param;
					for (int i = 0; i < m_items.Length; ++i)
						m_items[i] = (i == m_wonCard) ? bonus : dri.App.account.DailyChallenge_GetLeftBonus();

					CreateCards();
				}
				break;

			case "extraChance_rewardScreen":
				// Too few coins opens a dialog and leaves the opened cards as they are.
				if (dri.App.account.money.coins < EXTRA_CHANCE_COINS)
				{
					CreateNoEnoughCoinsDialog();
					break;
				}

				if (!dri.App.account.DailiyChallenge_BuyExtraChance())
					break;

				dri.App.account.Save();

				// A fresh array drops the last pick's items, and -1 brings back the closed card
				// buttons.
				m_items = new ShopItemBase[_CardPos.Length];
				m_wonCard = -1;
				CreateCards();
				break;

			default:
				base.OnEvent(e);
				break;
		}
	}

	//----------------------------------------------------------------------------------------------------
	void CreateCards()
	{
		// The previous cards layer is removed first, so each call shows only the current state.
		if (m_cardsLayer != null && m_destroyLayer != null)
		{
			m_destroyLayer(m_cardsLayer.name);
			m_cardsLayer = null;
		}

		m_cardsLayer = m_createLayer("reward_screen_cards", Renderer2D.RenderLayer.Layer1);
		if (m_cardsLayer == null)
			return;

		for (int i = 0; i < _CardPos.Length; ++i)
		{
			if (m_wonCard < 0)
			{
				TextButton.InspectorParams2 card = new TextButton.InspectorParams2();
				card._Button = _CardClosed;
				card._Position = _CardPos[i];
				card._Sound = _CardSound;
				// The card's index travels as the event param, which OnEvent stores as m_wonCard.
				m_cardsLayer.CreateButton(card, new Event("pick_rewardScreen", i));
				continue;
			}

			m_cardsLayer.CreateImage(Image.InspectorParams2.Create(i == m_wonCard ? _CardWon : _CardOpened, _CardPos[i]));

			// The item's icon is drawn over its card only when the slot and its icon are both set.
			if (m_items[i] && m_items[i].shopIcon)
				m_cardsLayer.CreateImage(Image.InspectorParams2.Create(m_items[i].shopIcon, _CardPos[i]));
		}

		if (m_wonCard < 0)
			return;

		// Writes the won title into the inspector field itself, which CreateText then reads.
		_WonText._Text = m_items[m_wonCard].title;
		m_cardsLayer.CreateText(_WonText);

		m_cardsLayer.CreateButton(_ButtonExtraChance, new Event("extraChance_rewardScreen"));

		MoneyControl cost = m_cardsLayer.CreateMoney(_ExtraChanceCost);
		if (cost != null)
			cost.Value = EXTRA_CHANCE_COINS;
	}
}

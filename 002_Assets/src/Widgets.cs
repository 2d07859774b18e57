/*
 * Builds the widgets for level results and leaderboards. There are two scrolling score tables: one
 * for a survival level, filled from friends or opponents plus the local player, and one for a
 * tournament. There is also a resurrect offer with a countdown, a share/reward button, and three
 * reward panels. Each widget's Init first sizes and places its area through a RectHelper
 * (placement, _Width, _Height, relative), then creates its controls on the given Layer. Widgets
 * that change after creation do it in ManualUpdate: the tables drive their scroller there, and the
 * resurrect widget runs its countdown there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using dri;
using dr;
using ui;

/// <summary>
/// Draws a ranked score table for one survival level. All rows are created once in Init, and the
/// LayerScroller built there is advanced by ManualUpdate each frame.
/// </summary>
public class Widget_RecordsSurvivalFB : Widget
{
	/// <summary>
	/// One table row; thePlayer marks rows that belong to the local player, which are the
	/// candidates for highlighting and for the initial scroll position.
	/// </summary>
	private class PlayerScore
	{
		public PlayerName playerName;
		public Texture playerPicture;
		public int score;
		public bool thePlayer;
		
		public PlayerScore(PlayerName pn, Texture pp, int s)
		{
			playerName = pn;
			playerPicture = pp;
			score = s;
			thePlayer = false;
		}
		
		public PlayerScore(PlayerName pn, Texture pp, int s, bool tp)
		{
			playerName = pn;
			playerPicture = pp;
			score = s;
			thePlayer = tp;
		}
	}
	
	/// <summary>
	/// The _FirstRow* parameters describe the first row only; Init moves their Y down by
	/// _RowDistance after each row, so they change during layout.
	/// </summary>
	public StaticText.InspectorParams _FirstRowPlaceNumber;
	public InspectorRect _FirstRowPicture;
	public StaticText.InspectorParams _FirstRowPlayerName;
	public int _MaxPlayerNameLength;
	public Number.InspectorParams _FirstRowPlayerValue;
	public int _RowDistance;
	public Image.InspectorParams2 _RecordHighlight;
	public int _FadeHeight;
	private LayerScroller m_layerScroller;
	private RectHelper m_widgetRect;
	
	/// <summary>
	/// Returns with nothing drawn if state or layer is null or the level is missing;
	/// m_layerScroller then stays null and ManualUpdate does nothing.
	/// </summary>
	public void Init(Account.LevelState state, LevelStates lstates, InspectorPos placement, Rect relative, Layer layer)
	{
		if (state == null || layer == null)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		// The placed rect is taken before MoveToOrigin, so the scroller viewport and the fade band
		// use the on-screen position while the rows are created relative to the origin.
		Rect rect = m_widgetRect.rect;
		m_widgetRect.MoveToOrigin();
		Level level = state.level;
		if (!level)
		{
			return;
		}
		List<Widget_RecordsSurvivalFB.PlayerScore> list = new List<Widget_RecordsSurvivalFB.PlayerScore>(32);
		// With a friend list, only friends with a score above zero are listed; otherwise every
		// known opponent with a positive score is used, without a picture.
		if (dr.Facebook.hasFriendList)
		{
			foreach (dr.Facebook.Player player in dr.Facebook.friendsArray)
			{
				int score = App.opponents.GetLevelScore(player.id, level._LevelID);
				if (score > 0)
				{
					list.Add(new PlayerScore(player.name, player.picture, score));
				}
			}
		}
		else
		{
			foreach (KeyValuePair<string, Opponents.Opponent> pair in App.opponents.opponents)
			{
				int levelScore = pair.Value.GetLevelScore(level._LevelID);
				if (levelScore <= 0)
				{
					continue;
				}
				list.Add(new PlayerScore(pair.Value.name, null, levelScore));
			}
		}
		// hasOtherScores decides how the local player's own scores are added and whether a
		// highlight can be drawn.
		bool hasOtherScores = list.Count != 0;
		PlayerName name = App.scores.playerName;
		Texture myPicture = null;
		// A signed-in player's name and picture replace the local score name.
		if (dr.Facebook.hasPlayer)
		{
			name = dr.Facebook.player.name;
			myPicture = dr.Facebook.player.picture;
		}
		// With nobody else to compare against, every stored score of the player is listed;
		// otherwise only the best one is added.
		if (!hasOtherScores)
		{
			foreach (int myScore in App.scores.GetLevelScores(level._LevelID))
			{
				list.Add(new PlayerScore(name, myPicture, myScore, true));
			}
		}
		else
		{
			int myBestScore = App.scores.GetLevelScore(level._LevelID);
			if (myBestScore > 0)
			{
				list.Add(new PlayerScore(name, myPicture, myBestScore, true));
			}
		}
		// -1 means no finished run to show; the highlight test below treats it as "match any own
		// row".
		int runScore = -1;
		if (lstates != null)
		{
			runScore = LevelProgressHelper.GetSurvivalValue(LevelProgressHelper.GetProgress(level), lstates);
			// The run gets its own row only when others are listed and it differs from the stored
			// best. Example: best 500, run 420 adds a 420 row. A run of 500 is already represented
			// by the best row.
			if (runScore >= 0 && hasOtherScores && runScore != App.scores.GetLevelScore(level._LevelID))
			{
				list.Add(new PlayerScore(name, myPicture, runScore, true));
			}
		}
		// Highest score first; rows with equal scores may come out in either order because
		// List.Sort is not stable.
		list.Sort(new System.Comparison<PlayerScore>(PlayerSorter));
		// At most 100 rows are created; lower places are dropped.
		int rowCount = Mathf.Min(list.Count, 100);
		bool meHighlighted = false;
		int extraRows = 0;
		int meRow = 0;
		for (int i = 0; i < rowCount; i++)
		{
			_FirstRowPlaceNumber._Text = (i + 1).ToString();
			m_widgetRect.CreateText(_FirstRowPlaceNumber, layer);
			PlayerScore playerScore = list[i];
			_FirstRowPlayerName._Text = playerScore.playerName.GetName(_MaxPlayerNameLength);
			m_widgetRect.CreateText(_FirstRowPlayerName, layer);
			m_widgetRect.CreateNumber(playerScore.score, _FirstRowPlayerValue, layer);
			if (playerScore.playerPicture)
			{
				Texture picture = playerScore.playerPicture;
				m_widgetRect.CreateImage(picture, _FirstRowPicture, new Rect(0f, 0f, picture.width, picture.height), layer);
			}
			// Picks the first own row matching the run score, or the first own row when there is
			// no run. Example: rows 900 (friend), 500 (me), 420 (me) with runScore 420 gives meRow
			// 2.
			if (!meHighlighted && playerScore.thePlayer && (playerScore.score == runScore || runScore == -1))
			{
				meRow = i;
				// A table made only of the player's own scores with no run gets no highlight, but
				// meRow still sets the scroll position.
				if (hasOtherScores || lstates != null)
				{
					HightlightLine(i, layer);
				}
				meHighlighted = true;
			}
			_FirstRowPlaceNumber._Pos._Y += _RowDistance;
			_FirstRowPlayerName._Pos._Y += _RowDistance;
			_FirstRowPlayerValue._Pos._Y += _RowDistance;
			_FirstRowPicture.rect.y += _RowDistance;
		}
		// The row pitch is scaled with the picture's alignment and scale, so the scroll content
		// height matches the rows as drawn.
		int rowHeight = (int)UI.CalcRect(new Rect(0f, 0f, 0f, _RowDistance), _FirstRowPicture.HAlign, _FirstRowPicture.VAlign, _FirstRowPicture._Scale).height;
		Rect scrollRect = new Rect(0f, 0f, m_widgetRect.rect.width, rowHeight * (rowCount + extraRows));
		m_layerScroller = new LayerScroller();
		m_layerScroller.Init(scrollRect, rect, 0.4f, layer);
		// The table scrolls to the player's row only when it is the fourth row or lower. Example:
		// meRow 5 with _RowDistance 60 gives SetXY(0, -300); meRow 2 stays at the top.
		if (meRow < 3)
		{
			meRow = 0;
		}
		m_layerScroller.SetXY(0, -meRow * _RowDistance);
		// The fade band height is scaled like the widget. _FadeEdges packs the band start above
		// the widget and the widget bottom, both as fractions of screen height, each followed by
		// screen height over band height. Example: screen 1000, band 50, rect y 200, height 400
		// gives (0.15, 20, 0.6, 20).
		float height = UI.CalcRect(new Rect(0f, 0f, 0f, _FadeHeight), placement._HAlign, placement._VAlign, placement._Scale).height;
		float invScreenHeight = 1f / UI.screenRect.height;
		float fadeScale = UI.screenRect.height / height;
		Vector4 fadeEdges = new Vector4((rect.y - height) * invScreenHeight, fadeScale, (rect.y + rect.height) * invScreenHeight, fadeScale);
		layer.SetMaterialProperty("_FadeEdges", fadeEdges);
	}
	
	public override void ManualUpdate()
	{
		if (m_layerScroller != null)
		{
			m_layerScroller.ManualUpdate();
		}
	}
	
	/// <summary>
	/// Moves the highlight down lineNumber rows, creates it, then restores the stored Y, so the
	/// serialized position stays at the first row for the next call.
	/// </summary>
	private void HightlightLine(int lineNumber, Layer layer)
	{
		int y = _RecordHighlight._Position._Y;
		_RecordHighlight._Position._Y += _RowDistance * lineNumber;
		m_widgetRect.CreateImage(_RecordHighlight, layer);
		_RecordHighlight._Position._Y = y;
	}
	
	/// <summary>
	/// Descending order: a higher score returns -1, so it is placed before the lower one.
	/// </summary>
	private static int PlayerSorter(Widget_RecordsSurvivalFB.PlayerScore p1, Widget_RecordsSurvivalFB.PlayerScore p2)
	{
		if (p1.score > p2.score)
		{
			return -1;
		}
		if (p1.score < p2.score)
		{
			return 1;
		}
		return 0;
	}
}

/// <summary>
/// Draws the same kind of scrolling table for a tournament. It keeps the order returned by
/// GetSortedPlayers, has no row cap, and always highlights the first player flagged as me.
/// </summary>
public class Widget_RecordsTournament : Widget
{
	private class PlayerScore
	{
		public PlayerName playerName;
		public Texture playerPicture;
		public int score;
		public bool thePlayer;
		
		public PlayerScore(PlayerName pn, Texture pp, int s)
		{
			playerName = pn;
			playerPicture = pp;
			score = s;
			thePlayer = false;
		}
		
		public PlayerScore(PlayerName pn, Texture pp, int s, bool tp)
		{
			playerName = pn;
			playerPicture = pp;
			score = s;
			thePlayer = tp;
		}
	}
	
	public StaticText.InspectorParams _FirstRowPlaceNumber;
	public InspectorRect _FirstRowPicture;
	public StaticText.InspectorParams _FirstRowPlayerName;
	public int _MaxPlayerNameLength;
	public Number.InspectorParams _FirstRowPlayerValue;
	public int _RowDistance;
	public Image.InspectorParams2 _RecordHighlight;
	public int _FadeHeight;
	private LayerScroller m_layerScroller;
	private RectHelper m_widgetRect;
	
	public void Init(Multiplayer.Tournament tournament, InspectorPos placement, Rect relative, Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		Rect rect = m_widgetRect.rect;
		m_widgetRect.MoveToOrigin();
		// Without a tournament, the area is placed but no rows or scroller are made, so
		// ManualUpdate has nothing to drive.
		if (tournament == null)
		{
			return;
		}
		List<Multiplayer.Player> sortedPlayers = tournament.GetSortedPlayers();
		int count = sortedPlayers.Count;
		bool meHighlighted = false;
		int meRow = 0;
		for (int i = 0; i < count; i++)
		{
			Multiplayer.Player player = sortedPlayers[i];
			_FirstRowPlaceNumber._Text = (i + 1).ToString();
			m_widgetRect.CreateText(_FirstRowPlaceNumber, layer);
			_FirstRowPlayerName._Text = player.name.GetName(_MaxPlayerNameLength);
			m_widgetRect.CreateText(_FirstRowPlayerName, layer);
			m_widgetRect.CreateNumber(player.score, _FirstRowPlayerValue, layer);
			if (player.picture)
			{
				Texture texture = player.picture;
				m_widgetRect.CreateImage(texture, _FirstRowPicture, new Rect(0f, 0f, texture.width, texture.height), layer);
			}
			// Only the first row flagged as me is highlighted, and it also becomes the row the
			// scroller starts on.
			if (!meHighlighted && player.me)
			{
				meRow = i;
				HightlightLine(i, layer);
				meHighlighted = true;
			}
			_FirstRowPlaceNumber._Pos._Y += _RowDistance;
			_FirstRowPlayerName._Pos._Y += _RowDistance;
			_FirstRowPlayerValue._Pos._Y += _RowDistance;
			_FirstRowPicture.rect.y += _RowDistance;
		}
		int rowHeight = (int)UI.CalcRect(new Rect(0f, 0f, 0f, _RowDistance), _FirstRowPicture.HAlign, _FirstRowPicture.VAlign, _FirstRowPicture._Scale).height;
		// Content height is one scaled row pitch per player, so an empty tournament gives a
		// zero-height scroll area.
		Rect scrollRect = new Rect(0f, 0f, m_widgetRect.rect.width, rowHeight * count);
		m_layerScroller = new LayerScroller();
		m_layerScroller.Init(scrollRect, rect, 0.4f, layer);
		if (meRow < 3)
		{
			meRow = 0;
		}
		m_layerScroller.SetXY(0, -meRow * _RowDistance);
		float height = UI.CalcRect(new Rect(0f, 0f, 0f, _FadeHeight), placement._HAlign, placement._VAlign, placement._Scale).height;
		float invScreenHeight = 1f / UI.screenRect.height;
		float fadeScale = UI.screenRect.height / height;
		Vector4 fadeEdges = new Vector4((rect.y - height) * invScreenHeight, fadeScale, (rect.y + rect.height) * invScreenHeight, fadeScale);
		layer.SetMaterialProperty("_FadeEdges", fadeEdges);
	}
	
	public override void ManualUpdate()
	{
		if (m_layerScroller != null)
		{
			m_layerScroller.ManualUpdate();
		}
	}
	
	private void HightlightLine(int lineNumber, Layer layer)
	{
		int y = _RecordHighlight._Position._Y;
		_RecordHighlight._Position._Y += _RowDistance * lineNumber;
		m_widgetRect.CreateImage(_RecordHighlight, layer);
		_RecordHighlight._Position._Y = y;
	}
	
	private static int PlayerSorter(Widget_RecordsTournament.PlayerScore p1, Widget_RecordsTournament.PlayerScore p2)
	{
		if (p1.score > p2.score)
		{
			return -1;
		}
		if (p1.score < p2.score)
		{
			return 1;
		}
		return 0;
	}
}

/// <summary>
/// Offers to buy a single Adrenaline item to resurrect, with a countdown. When the countdown
/// reaches zero, the buy button is replaced by a disabled timeout button, and the timer and bonus
/// box are hidden.
/// </summary>
public class Widget_Resurrect : Widget
{
	public Image.InspectorParams2 _Background;
	public InspectorPos _ItemIconPos;
	public TextButton.InspectorParams2 _ButtonResurrect;
	public TextButton.InspectorParams2 _ButtonResurrectTimeOut;
	public InspectorPos _PricePos;
	public Number.InspectorParams _Timer;
	public Image.InspectorParams2 _RandomBoxImage;
	public Number.InspectorParams _RandomBoxCount;
	public float _RandomBoxFreq;
	public float _RandomBoxAmp;
	public UI_ImageGroup[] _ImageGroups;
	private RectHelper m_widgetRect;
	private TextButton m_resurrectButton;
	private Number m_timer;
	private Image m_box;
	private Number m_boxCount;
	private Rect m_boxRect;
	private Layer m_layer;
	private float m_time;
	
	/// <summary>
	/// Valid only after Init has created m_widgetRect; before that m_widgetRect is null.
	/// </summary>
	public override Rect GetRect()
	{
		return m_widgetRect.rect;
	}
	
	/// <summary>
	/// True once the timeout has cleared the button. It is also true when no button was ever made,
	/// because Init returned early or the item was not a single Adrenaline.
	/// </summary>
	public bool resurrectTimerComplete
	{
		get
		{
			return m_resurrectButton == null;
		}
	}
	
	/// <summary>
	/// Rounds up, so 3.2 seconds left reads as 4, while the on-screen timer truncates it to 3.
	/// </summary>
	public int countDownTimer
	{
		get
		{
			return Mathf.CeilToInt(m_time);
		}
	}
	
	/// <summary>
	/// m_layer and m_time are stored before the item check, so ManualUpdate can still count down
	/// even when nothing was drawn.
	/// </summary>
	public void Init(ShopItemBase item, int boxesPicked, int countDownTime, InspectorPos placement, Rect relative, Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		m_layer = layer;
		m_time = countDownTime;
		if (!item || !item.valid)
		{
			return;
		}
		m_widgetRect.CreateImage(_Background, layer);
		foreach (UI_ImageGroup group in _ImageGroups)
		{
			m_widgetRect.CreateImageGroup(group, layer);
		}
		m_widgetRect.CreateImage(item.shopIcon, _ItemIconPos, layer);
		// The button, price, timer and box are created only for a single item of type Adrenaline;
		// any other valid item shows just the background and its icon.
		if (ShopHelpers.IsSingleItem(item) && ShopHelpers.GetType(item.GetItemUID(0)) == ShopHelpers.ItemType.Adrenaline)
		{
			Money price = item.price;
			// The button's event depends on funds at creation time: "buy_item" carries the item
			// and this widget, otherwise "no_enough_money" is raised.
			if (App.account.money.Enough(price))
			{
				m_resurrectButton = m_widgetRect.CreateButton(_ButtonResurrect, new ui.Event("buy_item", new Screen_Shop.ItemToBuy(item, this)), layer);
			}
			else
			{
				m_resurrectButton = m_widgetRect.CreateButton(_ButtonResurrect, new ui.Event("no_enough_money", null), layer);
			}
			// The price is shown in coins when it has any coins, otherwise in cash.
			if (price.coins > 0)
			{
				m_widgetRect.CreateMoney(price.coins, false, ui.MoneyControl.InspectorParams.Type.Coins, GlobalParams.MoneyStyles.Style.Default, _PricePos, layer);
			}
			else
			{
				m_widgetRect.CreateMoney(price.cash, false, ui.MoneyControl.InspectorParams.Type.Cash, GlobalParams.MoneyStyles.Style.Default, _PricePos, layer);
			}
			m_timer = m_widgetRect.CreateNumber((int)m_time, _Timer, layer);
			// The box's initial rect is saved as the base for the pulse animation, which shrinks
			// from that base on every update.
			if (boxesPicked > 0)
			{
				m_box = m_widgetRect.CreateImage(_RandomBoxImage, layer);
				m_boxCount = m_widgetRect.CreateNumber(boxesPicked, _RandomBoxCount, layer);
				if (m_box != null)
				{
					m_boxRect = m_box.rect;
				}
			}
			// A zero-time update sets the first pulse size and timer value, and switches straight
			// to the timeout button if the countdown starts at zero or less.
			ManualUpdate(0f);
		}
	}
	
	/// <summary>
	/// Counts m_time down by dt, does the timeout swap once (the null check on m_resurrectButton
	/// stops it from repeating), then animates the box and refreshes the timer.
	/// </summary>
	public void ManualUpdate(float dt)
	{
		m_time -= dt;
		if (m_time <= 0f && m_resurrectButton != null)
		{
			m_resurrectButton.enabled = false;
			m_resurrectButton.visible = false;
			m_resurrectButton = null;
			// The timeout button has no event and is disabled, so it only shows that the offer has
			// expired.
			TextButton timeOutButton = m_widgetRect.CreateButton(_ButtonResurrectTimeOut, null, m_layer);
			if (timeOutButton != null)
			{
				timeOutButton.enabled = false;
			}
			if (m_box != null)
			{
				m_box.visible = false;
			}
			if (m_boxCount != null)
			{
				m_boxCount.visible = false;
			}
			if (m_timer != null)
			{
				m_timer.visible = false;
			}
		}
		if (m_box != null)
		{
			Rect boxRect = m_boxRect;
			// The box shrinks inward by the same amount on each side, so it stays centred.
			// Example: amplitude 4, scale 1 and a sine peak of 1 move x and y by 4 and cut width
			// and height by 8.
			float pulse = Mathf.Abs(Mathf.Sin(m_time * Mathf.PI * _RandomBoxFreq)) * _RandomBoxAmp * UI.GetScaleH(_RandomBoxImage._Position._Scale);
			boxRect.x += pulse;
			boxRect.y += pulse;
			boxRect.width += -pulse * 2f;
			boxRect.height += -pulse * 2f;
			m_box.SetRect(boxRect);
		}
		if (m_timer != null)
		{
			// Shows m_time truncated and kept between 0 and 10. Example: 3.7 shows 3, and a
			// negative time shows 0.
			m_timer.Value = (int)Mathf.Clamp(m_time, 0f, 10f);
		}
	}
}

/// <summary>
/// A share button with a caption; the reward amount and its label appear only when reward is
/// positive.
/// </summary>
public class Widget_RewardButton : Widget
{
	public TextButton.InspectorParams2 _ButtonAndroid;
	public StaticText.InspectorParams _Text;
	public MoneyControl.InspectorParams _Reward;
	public StaticText.InspectorParams _RewardText;
	private RectHelper m_widgetRect;
	
	public void Init(ui.Event shareEvent, int reward, InspectorPos placement, Rect relative, Layer layer)
	{
		if (placement == null || layer == null)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		m_widgetRect.CreateButton(_ButtonAndroid, shareEvent, layer);
		m_widgetRect.CreateText(_Text, layer);
		if (reward > 0)
		{
			m_widgetRect.CreateMoney(reward, _Reward, layer);
			m_widgetRect.CreateText(_RewardText, layer);
		}
	}
}

/// <summary>
/// Shows a reward: an item icon, plus up to three lines for a non-shop item, cash and coins, then
/// the decorative image groups and texts.
/// </summary>
public class Widget_Rewards : Widget
{
	[Serializable]
	public class Line
	{
		public InspectorPos _TextPos;
		public InspectorPos _NumberPos;
	}
	
	public DRStyle_Image _DefaultIcon;
	public Number.InspectorParams _RandomBoxCount;
	public InspectorPos _ItemIconPos;
	public DRStyle_Number _NumberStyle;
	public Widget_Rewards.Line[] _Lines;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	private RectHelper m_widgetRect;
	
	public void Init(Reward reward, InspectorPos placement, Rect relative, Layer layer)
	{
		// At least three lines are required because the line index below can reach 2.
		if (layer == null || _Lines.Length < 3)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		// Falls back to _DefaultIcon when the reward has no icon or no item count.
		m_widgetRect.CreateImage((!reward.itemIcon || reward.itemCount <= 0) ? _DefaultIcon : reward.itemIcon, _ItemIconPos, layer);
		bool isShopItemReward = reward.itemType == Reward.ItemType.ShopItem;
		// Counts the lines to show. A shop-item reward takes no line; its count is drawn with
		// _RandomBoxCount instead.
		int lineCount = 0;
		if (reward.itemCount > 0 && !isShopItemReward)
		{
			lineCount++;
		}
		if (reward.money.cash > 0)
		{
			lineCount++;
		}
		if (reward.money.coins > 0)
		{
			lineCount++;
		}
		int lineIndex = 0;
		if (isShopItemReward)
		{
			if (reward.itemCount > 0)
			{
				m_widgetRect.CreateNumber(reward.itemCount, _RandomBoxCount, layer);
			}
		}
		else if (reward.itemCount > 0)
		{
			// A single line always uses _Lines[1]; several lines fill from index 0. Example: item
			// and coins put the item on _Lines[0] and coins on _Lines[1], while cash alone goes on
			// _Lines[1].
			Widget_Rewards.Line line = _Lines[(lineCount <= 1) ? 1 : 0];
			m_widgetRect.CreateText(reward.itemName, line._TextPos, layer);
			Number.InspectorParams numberParams = new Number.InspectorParams();
			numberParams._Pos = line._NumberPos;
			numberParams._Style = _NumberStyle;
			m_widgetRect.CreateNumber(reward.itemCount, numberParams, layer);
			lineIndex++;
		}
		if (reward.money.cash > 0)
		{
			Widget_Rewards.Line line2 = _Lines[(lineCount <= 1) ? 1 : lineIndex];
			m_widgetRect.CreateText("CASH BONUS", line2._TextPos, layer);
			m_widgetRect.CreateMoney(reward.money.cash, false, ui.MoneyControl.InspectorParams.Type.Cash, GlobalParams.MoneyStyles.Style.Default, line2._NumberPos, layer);
			lineIndex++;
		}
		if (reward.money.coins > 0)
		{
			Widget_Rewards.Line line3 = _Lines[(lineCount <= 1) ? 1 : lineIndex];
			m_widgetRect.CreateText("COINS BONUS", line3._TextPos, layer);
			m_widgetRect.CreateMoney(reward.money.coins, false, ui.MoneyControl.InspectorParams.Type.Coins, GlobalParams.MoneyStyles.Style.Default, line3._NumberPos, layer);
		}
		m_widgetRect.CreateImageGroups(_ImageGroups, layer);
		m_widgetRect.CreateTexts(_Texts, layer);
	}
}

/// <summary>
/// Shows a background, decorations and a cash amount equal to the level's survival value.
/// </summary>
public class Widget_RewardsBonus : Widget
{
	public Image.InspectorParams2 _Background;
	public MoneyControl.InspectorParams _Cash;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	private RectHelper m_widgetRect;
	
	public void Init(LevelDesc level, LevelStates lstates, InspectorPos placement, Rect relative, Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		m_widgetRect.CreateImage(_Background, layer);
		m_widgetRect.CreateImageGroups(_ImageGroups, layer);
		// The static parts are created before the level checks, so they appear even when no amount
		// can be computed.
		m_widgetRect.CreateTexts(_Texts, layer);
		if (level == null || lstates == null)
		{
			return;
		}
		dr.LevelProgress progress = LevelProgressHelper.GetProgress(level);
		if (!progress)
		{
			return;
		}
		int survivalValue = LevelProgressHelper.GetSurvivalValue(progress, lstates);
		m_widgetRect.CreateMoney(survivalValue, _Cash, layer);
	}
}

/// <summary>
/// Shows a survival result: the achieved value with an icon, the checkpoint reward lines, and a cup
/// or substitute image.
/// </summary>
public class Widget_RewardsSurvivial : Widget
{
	[Serializable]
	public class Line
	{
		public InspectorPos _TextPos;
		public InspectorPos _NumberPos;
	}
	
	public Image.InspectorParams2 _Background;
	public DRStyle_Image _NoCupImage;
	public DRStyle_Image _BronzeCupImage;
	public DRStyle_Image _SilverCupImage;
	public DRStyle_Image _GoldCupImage;
	public InspectorPos _CupPos;
	public Image.InspectorParams2 _SurvivialDistanceIcon;
	public Number.InspectorParams _SurvivialDistanceValue;
	public Image.InspectorParams2 _SurvivialKillIcon;
	public Number.InspectorParams _SurvivialKillValue;
	public Image.InspectorParams2 _SurvivialCollectIcon;
	public Number.InspectorParams _SurvivialCollectValue;
	public Widget_RewardsSurvivial.Line[] _Lines;
	public DRStyle_Number _NumberStyle;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	private RectHelper m_widgetRect;
	
	public void Init(LevelDesc level, LevelStates lstates, InspectorPos placement, Rect relative, Layer layer)
	{
		if (layer == null)
		{
			return;
		}
		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		m_widgetRect.CreateImage(_Background, layer);
		m_widgetRect.CreateImageGroups(_ImageGroups, layer);
		m_widgetRect.CreateTexts(_Texts, layer);
		if (level == null || lstates == null)
		{
			return;
		}
		dr.LevelProgress progress = LevelProgressHelper.GetProgress(level);
		if (!progress)
		{
			return;
		}
		int survivalValue = LevelProgressHelper.GetSurvivalValue(progress, lstates);
		// Starts with an empty reward, so without a reached checkpoint no bonus lines appear and
		// the cup fallback finds no item icon.
		Reward reward = new Reward(null);
		LevelProgress_Survivial.CheckPoint reachedSurvivalCheckPoint = LevelProgressHelper.GetReachedSurvivalCheckPoint(progress, survivalValue);
		dr.ui.Style_Image locationBanner = null;
		if (reachedSurvivalCheckPoint != null)
		{
			// Distance and no-weapon survival share the distance icon and value slot; any other
			// level type shows no stat.
			switch (progress.levelType)
			{
			case LevelProgress.LevelType.Distance_Survival:
				m_widgetRect.CreateImage(_SurvivialDistanceIcon, layer);
				m_widgetRect.CreateNumber(survivalValue, _SurvivialDistanceValue, layer);
				break;
				
			case LevelProgress.LevelType.NoWeapon_Survival:
				m_widgetRect.CreateImage(_SurvivialDistanceIcon, layer);
				m_widgetRect.CreateNumber(survivalValue, _SurvivialDistanceValue, layer);
				break;
				
			case LevelProgress.LevelType.Kill_Survival:
				m_widgetRect.CreateImage(_SurvivialKillIcon, layer);
				m_widgetRect.CreateNumber(survivalValue, _SurvivialKillValue, layer);
				break;
				
			case LevelProgress.LevelType.Collect_Survival:
				m_widgetRect.CreateImage(_SurvivialCollectIcon, layer);
				m_widgetRect.CreateNumber(survivalValue, _SurvivialCollectValue, layer);
				break;
			}
			reward = new Reward(reachedSurvivalCheckPoint._Reward);
			if (reachedSurvivalCheckPoint._Item)
			{
				ShopItemBase item = ShopHelpers.GetItem(reachedSurvivalCheckPoint._Item.prefabUID);
				// A location item supplies the banner used as the cup fallback, and clears the
				// account's last unlocked location marker if one is set.
				if (item && ShopHelpers.GetType(reachedSurvivalCheckPoint._Item.prefabUID) == ShopHelpers.ItemType.Location)
				{
					locationBanner = item.shopBanner;
					if (App.account.lastUnlockedLocation)
					{
						App.account.ClearLastUnlockedLocation();
					}
				}
			}
		}
		// Lines stack from index 0 in the order cash, coins, item. Example: coins and an item use
		// _Lines[0] and _Lines[1].
		if (_Lines.Length >= 3)
		{
			int lineIndex = 0;
			if (reward.money.cash > 0)
			{
				Widget_RewardsSurvivial.Line line = _Lines[0];
				m_widgetRect.CreateText("CASH BONUS", line._TextPos, layer);
				m_widgetRect.CreateMoney(reward.money.cash, false, ui.MoneyControl.InspectorParams.Type.Cash, GlobalParams.MoneyStyles.Style.Default, line._NumberPos, layer);
				lineIndex++;
			}
			if (reward.money.coins > 0)
			{
				Widget_RewardsSurvivial.Line line2 = _Lines[lineIndex];
				m_widgetRect.CreateText("COINS BONUS", line2._TextPos, layer);
				m_widgetRect.CreateMoney(reward.money.coins, false, ui.MoneyControl.InspectorParams.Type.Coins, GlobalParams.MoneyStyles.Style.Default, line2._NumberPos, layer);
				lineIndex++;
			}
			if (reward.itemCount > 0)
			{
				Widget_RewardsSurvivial.Line line3 = _Lines[lineIndex];
				m_widgetRect.CreateText(reward.itemName, line3._TextPos, layer);
				Number.InspectorParams numberParams = new Number.InspectorParams();
				numberParams._Pos = line3._NumberPos;
				numberParams._Style = _NumberStyle;
				m_widgetRect.CreateNumber(reward.itemCount, numberParams, layer);
				lineIndex++;
			}
		}
		// Cup numbers 0, 1 and 2 pick bronze, silver and gold; any other value uses the fallback
		// image.
		int cupNumber = LevelProgressHelper.GetCupNumber(progress, survivalValue);
		switch (cupNumber)
		{
		case 0:
			m_widgetRect.CreateImage(_BronzeCupImage, _CupPos, layer);
			break;
			
		case 1:
			m_widgetRect.CreateImage(_SilverCupImage, _CupPos, layer);
			break;
			
		case 2:
			m_widgetRect.CreateImage(_GoldCupImage, _CupPos, layer);
			break;
			
		default:
			// The fallback order is the location banner, then the reward's item icon, then
			// _NoCupImage.
			m_widgetRect.CreateImage((!locationBanner) ? ((!reward.itemIcon) ? _NoCupImage : reward.itemIcon) : locationBanner, _CupPos, layer);
			break;
		}
	}
}

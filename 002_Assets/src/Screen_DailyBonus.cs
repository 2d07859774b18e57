/*
 * Shows the daily bonus track: one Widget_DailyBonus per entry of _BonusPos, each given its day
 * and the account's current day. The continue button and the back key fire the same event. OnEvent
 * handles it by calling DropNewDailyBonus and saving the account. It then goes on to the menu
 * screen carried in Params, or to the main screen when none came.
 */
using UnityEngine;
using ui;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

//----------------------------------------------------------------------------------------------------
// daily bonus screen: shown before the menu screen on a new day (the bonus is already collected);
// continue goes on to the screen that was asked for
//----------------------------------------------------------------------------------------------------
public class Screen_DailyBonus : Screen
{
	public class Params
	{
		public DR_Menu.MenuScreen menuScreen;
		public object screenParams;
	}

	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonContinue;
	public Widget_DailyBonus _BonusWidget;
	public InspectorPos[] _BonusPos;
	public AudioClip _Sound;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Params m_params;
	Layer m_layer;

	//----------------------------------------------------------------------------------------------------
	protected override bool OnBackButton()
	{
		if (m_layer == null)
			return false;

		m_layer.FireEvent(new Event("continue_dailyBonusScreen"));
		return true;
	}

	//----------------------------------------------------------------------------------------------------
	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		if (createLayer == null)
			return;

		base.Init(createLayer, destroyLayer, param);

		// A param that is not a Params gives null, which OnEvent treats as going to the main
		// screen.
		m_params = param as Params;

		m_layer = createLayer("dailyBonus_screen", Renderer2D.RenderLayer.Layer0);
		if (m_layer == null)
			return;

		m_layer.CreateImage(_Background);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		m_layer.CreateButton(_ButtonContinue, new Event("continue_dailyBonusScreen"));

		int currentDay = dri.App.account.dailyBonusDay;
		// Days run from 0 to _BonusPos.Length-1. For example, 7 positions give days 0 to 6. A day
		// with no bonus from globalParams, or no widget prefab, gets no widget.
		for (int day = 0; day < _BonusPos.Length; ++day)
		{
			dr.DailyBonus bonus = dri.App.globalParams.GetDailyBonusByDay(day);
			if (!bonus || !_BonusWidget)
				continue;

			Widget_DailyBonus widget = InstantiateGui<Widget_DailyBonus>(_BonusWidget);
			if (widget)
				widget.Init(bonus, day, currentDay, _BonusPos[day], UI.screenRect, m_layer);
		}

		UI.PlaySound(_Sound);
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
			case "continue_dailyBonusScreen":
				// The account is saved right after, so the change outlives the session.
				dri.App.account.DropNewDailyBonus();
				dri.App.account.Save();

				if (m_params != null)
					App.LoadMainMenu(m_params.menuScreen, m_params.screenParams, false);
				else
					m_layer.FireEvent(new Event("screen_main"));
				break;

			default:
				base.OnEvent(e);
				break;
		}
	}
}

/*
 * Builds a statistics screen on its own render layer and fills its text and money controls from
 * App.account.statistics once, in Init. The Continue button and the back button both raise the
 * "screen_options" event. ManualDestroy removes the layer by name before the base teardown.
 */
using UnityEngine;
using ui;
using dri;
using dr;

public class Screen_Statistics : ui.Screen
{
	public ui.Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonContinue;
	public StaticText.InspectorParams _ZombieKilled_Grenade;
	public StaticText.InspectorParams _ZombieKilled_Headshot;
	public StaticText.InspectorParams _ZombieKilled_Total;
	public StaticText.InspectorParams _MetersSurvived;
	public MoneyControl.InspectorParams _CashPicked;
	public MoneyControl.InspectorParams _CashErn;
	public MoneyControl.InspectorParams _CoinsErn;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Layer m_layer;

	override protected bool OnBackButton()
	{
		if (m_layer == null)
			return false;

		m_layer.FireEvent (new ui.Event ("screen_options"));

		return true;
	}
	
	override public void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		// With no layer factory nothing is built and m_layer stays null, so OnBackButton returns
		// false and ManualDestroy skips the layer removal.
		if (createLayer == null)
			return;

		base.Init (createLayer, destroyLayer, param);

		m_layer = createLayer ("statistics_screen", Renderer2D.RenderLayer.Layer0);

		if (m_layer == null)
			return;

		m_layer.CreateImage (_Background);

		CreateImageGroups (_ImageGroups, m_layer);
		CreateTexts (_Texts, m_layer);

		m_layer.CreateButton (_ButtonContinue, new ui.Event ("screen_options"));
		
		dr.Account.Statistics stats = App.account.statistics;

		// The numbers are written into the inspector params before those params are passed to
		// CreateText below.
		_ZombieKilled_Grenade._Text = stats.zombieKilled_Grenade.ToString ();
		_ZombieKilled_Headshot._Text = stats.zombieKilled_Headshot.ToString ();
		// The total adds all three kill counters, e.g. 10 weapon + 3 grenade + 2 headshot gives
		// "15".
		_ZombieKilled_Total._Text = (stats.zombieKilled_Weapon + stats.zombieKilled_Grenade + stats.zombieKilled_Headshot).ToString ();
		_MetersSurvived._Text = stats.metersRunned.ToString ();

		m_layer.CreateText (_ZombieKilled_Grenade);
		m_layer.CreateText (_ZombieKilled_Headshot);
		m_layer.CreateText (_ZombieKilled_Total);
		m_layer.CreateText (_MetersSurvived);

		// A money value is set only when CreateMoney returns a control.
		MoneyControl mm = m_layer.CreateMoney (_CashPicked);

		if (mm != null)
			mm.Value = stats.cashPicked;

		mm = m_layer.CreateMoney (_CashErn);

		if (mm != null)
			mm.Value = stats.cashErn;

		mm = m_layer.CreateMoney (_CoinsErn);
		
		if (mm != null)
			mm.Value = stats.coinsErn;
	}

	override public void ManualDestroy()
	{
		if (m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			// Clearing m_layer keeps a second call from destroying the same layer name again.
			m_layer = null;
		}

		base.ManualDestroy ();
	}
}

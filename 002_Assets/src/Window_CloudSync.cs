/*
 * Shows cloud save data (rank and time from a server request) next to the local rank and local
 * save time, with download and upload buttons. Init needs createLayer to do anything. Without a
 * request or its server data, it shows only the background, image groups and texts, and no
 * buttons.
 */
using UnityEngine;
using ui;
using dr;
using System.Globalization;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_CloudSync : Window
{
	[Header("Scene Params")]
	public Image.InspectorParams2 _Background;
    public TextButton.InspectorParams2 _ButtonDownload;
    public TextButton.InspectorParams2 _ButtonUpload;
    public StaticText.InspectorParams _CloudRank;
	public StaticText.InspectorParams _CloudTime;
    public StaticText.InspectorParams _LocalRank; 
	public StaticText.InspectorParams _LocalTime;
    public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	
	Layer m_layer;
	
	public void Init(GameServer_Azure.IRequest request, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null) return;

		InitWindow(createLayer, destroyLayer);
		
		m_layer = createLayer("cloudSynk_window", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null) return;

		m_layer.opaque = true;
		
		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		if (request == null || request.serverGameData == null) return;
		
		// Each text's inspector params are overwritten with the live value before the text is
		// created.
		_CloudRank._Text = request.serverGameData.rank.ToString();
		CreateText(_CloudRank, m_layer);

		_CloudTime._Text = request.serverGameData.time;
		CreateText(_CloudTime, m_layer);

		_LocalRank._Text = dri.App.account.mission.rank.ToString();
		CreateText(_LocalRank, m_layer);

		// A fixed en-US culture keeps the month abbreviation in English on any device. The format
		// gives the day without a leading zero, a short month, a four-digit year and 24-hour time.
		CultureInfo cinfo = new CultureInfo("en-US");
		_LocalTime._Text = dri.App.prefs.versionTime.ToLocalTime().ToString("d MMM yyyy HH:mm", cinfo);
		
		CreateText(_LocalTime, m_layer);
	    // Both button events carry the request as their parameter, so their handlers can act on
	    // the same server data.
	    Event downloadEvent = new Event("download_cloudSynkWindow", request);	          
		CreateButton(_ButtonDownload, downloadEvent, m_layer);  

		Event uploadEvent = new Event("upload_cloudSynkWindow", request);
		CreateButton(_ButtonUpload, uploadEvent, m_layer); 
	}

	public override void ManualDestroy()
	{
		if (m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}
		base.ManualDestroy();
	}
}

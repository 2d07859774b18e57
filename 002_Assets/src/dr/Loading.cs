/*
 * Builds and drives the loading screen shown before a level. Loading is a base with no-op update
 * and destroy hooks. Loading_Level.Init builds one layer holding the background, an optional level
 * widget, a survival rewards line or a random tip, a mission widget, a progress animation and
 * extra image groups. ManualUpdate advances the progress animation and refreshes the layer, and
 * ManualDestroy tears it all down. Loading_Progress flips between frames at a fixed rate, with an
 * optional second row of frames.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ui;

namespace dr
{
	public class Loading
	{
		public virtual void ManualUpdate()
		{
		
		}
		
		public virtual void ManualDestroy()
		{
			
		}
	}
	
	public class Loading_Level : Loading
	{
		[Serializable]
		public class InspectorParams
		{
			public Image.InspectorParams2 _Background = null;
			public Widget_Level _Level = null;
			public InspectorPos _LevelPos = null;
			public Widget_Mission _MissionWidget = null;
			public InspectorPos _MissionPos = null;
			public Inspector_LoadingProgress _LoadingProgress = null;
			public InspectorPos _LoadingPos = null;
			public StaticText.InspectorParams _Tip = null;
			public LoadingTips _Tips = null;
			public InspectorPos _SurvivalRewardsLine = null;
			public UI_ImageGroup[] _ImageGroups;
		}
		
		private Layer m_layer = null;
		private Loading_Progress m_loading = null;
		private Widget_Level m_level = null;
		private Widget_Mission m_mission = null;
		private bool m_initialized = false;
		
		public void Init( InspectorParams param, LevelDesc level )
		{
			// A second call, or null params, does nothing; ManualDestroy clears the flag so Init
			// can build the screen again.
			if ( m_initialized || param == null ) return;
			
			m_layer = new Layer( "@level_loading", Renderer2D.RenderLayer.Layer3, null );
			
			m_layer.CreateImage( param._Background );
			bool showTip = true;
			
			if ( level )
			{
				if ( param._Level )
				{
					m_level = UnityEngine.Object.Instantiate( param._Level ) as Widget_Level;
					if ( m_level ) m_level.Init( level, true, param._LevelPos, UI.screenRect, m_layer );
				}
				
				LevelProgress progress = LevelProgressHelper.GetProgress( level );
				// For survival levels that have a rewards line, that line is shown in place of the
				// loading tip.
				if ( ( progress is global::LevelProgress_Survivial ) )
				{
					global::LevelProgress_Survivial progressSur = progress as global::LevelProgress_Survivial;
					if ( progressSur._RewardsLine )
					{
						Image.InspectorParams2 param2 = new Image.InspectorParams2();
						param2._Image = progressSur._RewardsLine;
						param2._Position = param._SurvivalRewardsLine;
						m_layer.CreateImage( param2 );
						showTip = false;
					}
				}
			}
			
			if ( param._MissionWidget )
			{
				m_mission = UnityEngine.Object.Instantiate( param._MissionWidget ) as Widget_Mission;
				if ( m_mission )
				{
					m_mission.Init( dri.App.account.mission, param._MissionPos, UI.screenRect, m_layer );
				}
			}
			
			if ( param._LoadingProgress )
			{
				m_loading = new Loading_Progress();
				m_loading.Init( param._LoadingProgress._LoadingProgress, param._LoadingPos, UI.screenRect, m_layer );
			}
			
			if ( showTip && param._Tips )
			{
				// The chosen tip is written into the shared _Tip params object, so it stays there
				// after this screen is gone.
				param._Tip._Text = param._Tips.GetRandomTip();
				m_layer.CreateText( param._Tip );
			}
			
			foreach ( var g in param._ImageGroups )
			{
				foreach (var image in g._Images)
				{
					m_layer.CreateImage( image );
				}
			}
			
			m_layer.ManualUpdate();
			// Set only after every element exists; ManualUpdate and ManualDestroy do nothing until
			// then.
			m_initialized = true;
		}
		
		public override void ManualUpdate()
		{
			if ( !m_initialized ) return;
			if ( m_loading != null )
			{
				// Uses real delta time, so the animation runs at its set rate whatever the game
				// time scale.
				m_loading.ManualUpdate( dri.App.realDeltaTime );
			}
			m_layer.ManualUpdate();
		}
		
		public override void ManualDestroy()
		{
			if ( !m_initialized ) return;
			if ( m_level )
			{
				UnityEngine.Object.DestroyImmediate( m_level.gameObject );
				m_level = null;
			}
			
			if ( m_mission )
			{
				UnityEngine.Object.DestroyImmediate( m_mission.gameObject );
				m_mission = null;
			}
			
			m_layer.Destroy();
			m_layer = null;
			// Widgets are destroyed first, because they were initialised onto this layer.
			m_initialized = false;
		}
	}
	
	public class Loading_Progress
	{
		[Serializable]
		public class InspectorParams
		{
			public ui.Style_Image[] _Images = null;
			public ui.Style_Image[] _Images2 = null;
			public int _Images2YShift = 0;
			public float _FPS = 0;
		}
		
		private float m_time = 0f;
		private List<Image> m_images = new List<Image>();
		private List<Image> m_images2 = new List<Image>();
		private float m_fps = 1f;
		private int m_currentFrame = 0;
		private int m_currentFrame2 = 0;
		private bool m_initialized = false;
		
		/// <summary>
		/// Creates one image per frame on the given layer and makes only the first one of each row
		/// visible. Calls after the first, and calls with a null param, pos or layer, do nothing.
		/// If it returns early, ManualUpdate only gathers time.
		/// </summary>
		public void Init( InspectorParams param, InspectorPos pos, Rect relative, Layer layer )
		{
			if ( m_initialized ) return;
			if ( param == null || pos == null || layer == null ) return;
			
			// A frame rate of zero or less falls back to 1 frame per second.
			m_fps = param._FPS > 0 ? param._FPS : 1f;
			
			if ( param._Images != null )
			{
				m_images.Capacity = param._Images.Length;
				foreach ( var image in param._Images )
				{
					Image.InspectorParams2 p = new Image.InspectorParams2();
					p._Image = image;
					p._Position = pos;
					Image img = layer.CreateImage( p, relative );
					// Frames that fail to create are skipped, so list indices count only the
					// images that were created.
					if ( img == null ) continue;
					img.visible = ( m_images.Count == 0 );
					m_images.Add( img );
				}
			}
			
			if ( param._Images2 != null )
			{
				m_images2.Capacity = param._Images2.Length;
				// The clone keeps the second row's Y shift from changing the caller's position
				// object.
				InspectorPos pos2 = pos.Clone();
				pos2._Y += param._Images2YShift;
				foreach ( var image2 in param._Images2 )
				{
					Image.InspectorParams2 p2 = new Image.InspectorParams2();
					p2._Image = image2;
					p2._Position = pos2;
					Image img2 = layer.CreateImage( p2, relative );
					if ( img2 == null ) continue;
					img2.visible = ( m_images2.Count == 0 );
					m_images2.Add( img2 );
				}
			}
			
			layer.ManualUpdate();
			m_initialized = true;
		}
		
		public void ManualUpdate( float dt )
		{
			m_time += dt;
			
			// n counts the whole frame intervals gathered so far.
			int n = Mathf.FloorToInt( m_time * m_fps );
			
			if ( n == 0 ) return;				
			
			// Only one frame is advanced per call, whatever n is. Both rows step together but wrap
			// separately by their own length.
			if ( m_images.Count > 0 )
			{
				m_images[ m_currentFrame ].visible = false;
				m_currentFrame++;
				if ( m_currentFrame >= m_images.Count )
				{
					m_currentFrame = 0;
				}
				m_images[ m_currentFrame ].visible = true;
			}
			
			if ( m_images2.Count > 0 )
			{
				m_images2[ m_currentFrame2 ].visible = false;
				m_currentFrame2++;
				if ( m_currentFrame2 >= m_images2.Count )
				{
					m_currentFrame2 = 0;
				}
				m_images2[ m_currentFrame2 ].visible = true;
			}
			
			// Subtracts all n intervals. With fps 10 and 0.25 s gathered, n is 2, one frame
			// advances, and 0.05 s is left over.
			m_time -= n / m_fps;
		}
	}
}

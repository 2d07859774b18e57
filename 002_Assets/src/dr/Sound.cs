/*
 * Plays all game audio through one static facade: 2D one-shot clips on a shared source, one music
 * track that switches by fading out, and positional sounds on AudioSources owned by the caller.
 * Init must run first; until then most calls return without effect. PlayGame3DSoundClip queues
 * positional sounds and ManualUpdate admits them, keeping at most MAX_3D_SOUND active and
 * replacing the lowest priority one when a request with a higher priority arrives. Their volumes
 * and fades go through a VolumeMixer that scales everything by the global sound volume.
 * ManualUpdate must be called every frame to advance fades and the queue.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr
{
    public class Sound
    {
		/// <summary>
		/// Cap on active positional sounds; once it is reached, a new request must outrank the
		/// lowest active priority to get a slot.
		/// </summary>
		private const int MAX_3D_SOUND = 4;
		/// <summary>
		/// Zero makes admitted sounds start at full volume at once, because the mixer applies a
		/// duration of zero or less immediately.
		/// </summary>
		private const float DEFAULT_CROSSFADE_IN = 0f;
		/// <summary>
		/// Seconds over which a displaced positional sound fades to silence.
		/// </summary>
		private const float DEFAULT_CROSSFADE_OUT = 0.8f;

        /// <summary>
        /// Root object that survives scene loads; the one-shot and music objects are parented under
        /// it.
        /// </summary>
        static private GameObject		m_gameObject	= null;
		/// <summary>
		/// The single listener, on its own persistent object; SetListenerPos moves it.
		/// </summary>
		static private AudioListener	m_listener		= null;
		
		/// <summary>
		/// Shared source for PlaySound and PlayGameSound; each call layers another one-shot on it.
		/// </summary>
		static private AudioSource		m_soundSource	= null;
		/// <summary>
		/// Stored even before Init, and Init applies it as the mute state.
		/// </summary>
		static private bool				m_soundEnabled	= true;
		static private float			m_soundVolume	= 1.0f;
		static private VolumeMixer		m_mixer			= null;

		
		
		/// <summary>
		/// Pairs a caller's AudioSource with its priority; a higher number wins a slot.
		/// </summary>
		private class Game3DSound
		{
			public AudioSource	source;
			public int			priority;
		}
		/// <summary>
		/// Active positional sounds; only AddGame3DSound appends, and only while the count is below
		/// MAX_3D_SOUND, so the list never exceeds that cap.
		/// </summary>
		static private List<Game3DSound>	m_game3DSounds			= new List<Game3DSound>(MAX_3D_SOUND);
		/// <summary>
		/// Requests made since the last ManualUpdate; that update admits what it can and clears the
		/// rest, so a request that is not admitted is dropped.
		/// </summary>
		static private List<Game3DSound>	m_waitingGame3DSounds	= new List<Game3DSound>(64);

		/// <summary>
		/// While set, ManualUpdate skips mixer fades and the queue, so queued requests wait until
		/// unpause.
		/// </summary>
		static private bool					m_game3DSoundsPaused	= false;


		
		/// <summary>
		/// Single music track. A switch fades the current clip out linearly, then starts the next
		/// clip at full volume; there is no fade-in.
		/// </summary>
		private class Music
		{
            private AudioSource m_source;

			private bool		m_isPlaying;
			/// <summary>
			/// Clip waiting for the current fade-out to finish; ManualUpdate starts it and then
			/// clears this field.
			/// </summary>
			private AudioClip	m_nextMusic;
			private bool		m_nextMusicLoop;

			/// <summary>
			/// Fade progress: ManualUpdate counts m_fadeTime up from zero to m_fadeDuration.
			/// </summary>
			private bool		m_onFade;
			private float		m_fadeTime;
			private float		m_fadeDuration;
			
			internal void Init( GameObject parent )
			{
				GameObject obj = new GameObject( "@music" );
				if( parent )
				{
					obj.transform.parent = parent.transform;
				}
				obj.AddComponent<AudioSource>();
                // obj.audio is the AudioSource just added; playOnAwake is off so nothing sounds
                // until PlayMusic.
                m_source			= obj.audio;
				m_source.playOnAwake	= false;
			}

			private bool		m_musicEnabled		= true;
			internal bool musicEnabled
			{
				get						{ return m_musicEnabled; }
				set
				{
					if( m_musicEnabled == value )	return;
					
					m_musicEnabled = value;

					// With nothing playing only the flag changes; a later PlayMusic honours it.
					if( !m_isPlaying )	return;

					if( m_musicEnabled )
					{
						m_source.Play();
					}
					else
					{
						m_source.Pause();
					}
				}
			}

			private float		m_musicVolume		= 1.0f;
			internal float musicVolume
			{
				get						{ return m_musicVolume; }
				set
				{
					// The value is clamped to 0..1, and setting the same value again skips the
					// volume refresh.
					float volume	= Mathf.Clamp01( value );
					if( volume == m_musicVolume )
					{
						return;
					}
					m_musicVolume = volume;
					UpdateVolume();
				}
			}
			
			internal bool isPlaying
			{
				// Also requires the source itself to be playing, so a non-looping clip that has
				// ended reads as stopped and PlayMusic then switches without a fade.
				get						{ return m_isPlaying && m_source != null && m_source.isPlaying; }
			}

			
			
			internal void Pause( bool pause )
			{
				if( !m_isPlaying )	return;
				
				if( pause )
				{
					m_source.Pause();
				}
				else
				{
					// Resuming while music is disabled leaves it paused; the musicEnabled setter
					// resumes it later.
					if( !m_musicEnabled )	return;
					m_source.Play();
				}
			}

			internal void PlayMusic( AudioClip music, bool loop, float fadeTime )
			{
				if( !music )	return;

				// From silence there is nothing to fade out, so the new clip starts at once.
				if( !isPlaying ) fadeTime = 0f;

				if( fadeTime > 0f )
				{
					m_fadeDuration	= fadeTime;
					m_fadeTime		= 0f;
					m_onFade		= true;
					// The current clip keeps playing while it fades; ManualUpdate swaps in this
					// clip when the fade completes.
					m_nextMusic		= music;
					m_nextMusicLoop	= loop;
				}
				else
				{
					StopMusic();
					
					m_nextMusic		= null;

					m_source.clip		= music;
					m_source.loop		= loop;
					m_source.volume		= m_musicVolume * m_volumeMultipler;
					// Set even while music is disabled, so enabling music later starts this clip.
					m_isPlaying			= true;
					if( m_musicEnabled )
					{
						m_source.Play();
					}
				}
			}

			private float m_volumeMultipler = 1f;
			internal void SetMusicVolumeMultiplier( float multiplier )
			{
				m_volumeMultipler = multiplier;
				UpdateVolume();
			}

			internal void FadeMusic( float fadeTime )
			{
				// Fades the current clip out; when the fade ends, music stops unless PlayMusic
				// left a clip pending.
				if( !m_isPlaying )	return;

				m_fadeDuration	= fadeTime;
				m_fadeTime		= 0f;
				m_onFade		= true;
			}

			internal void StopMusic()
			{
				m_onFade		= false;

				if( !m_isPlaying )	return;
					
				m_source.Stop();
				m_isPlaying		= false;
			}
			
			internal void ManualUpdate( float dt )
			{
				// Fade time does not advance while music is disabled, so the fade resumes where it
				// stopped once music is enabled again.
				if( !m_musicEnabled )			return;
				if( !m_onFade )					return;

				m_fadeTime += dt;
				// Example: with a duration of 2 s, after 0.5 s UpdateVolume sets 0.75 of the full
				// volume.
				if( m_fadeTime < m_fadeDuration )
				{
					UpdateVolume();
				}
				else
				{
					// StopMusic clears m_onFade, so the next clip below plays without any fade.
					StopMusic();

					if( !m_nextMusic )	return;
					m_source.clip		= m_nextMusic;
					m_source.loop		= m_nextMusicLoop;
					m_source.volume		= m_musicVolume * m_volumeMultipler;
					m_source.Play();
					m_isPlaying			= true;
					m_nextMusic			= null;
				}
			}
			
			private void UpdateVolume()
			{
				if( !m_isPlaying )	return;

				if( !m_onFade )
				{
					m_source.volume		= m_musicVolume * m_volumeMultipler;
				}
				else
				{
					// Linear fade-out factor that runs from 1 down to 0 over the fade duration.
					float f = 1.0f - m_fadeTime / m_fadeDuration;
					m_source.volume		= f * m_musicVolume * m_volumeMultipler;
				}
			}
		}
		static private Music				m_music		= new Music();


		
		// volume mixer class
		private class VolumeMixer
		{
			/// <summary>
			/// One tracked fade: time runs from 0 to 1 at speed per second, moving a volume at
			/// mixer level from 'from' to 'to', and globalVolume then scales it.
			/// </summary>
			private class Source
			{
				public AudioSource	source;
				public float		time;
				public float		speed;
				public float		from;
				public float		to;
				public float		globalVolume;
				
				/// <summary>
				/// Stops the source once it is silent, but only when the fade target is also zero,
				/// so a fade-in from zero is not stopped at its first step.
				/// </summary>
				public void SetVolume( float volume )
				{
					volume *= globalVolume;
					source.volume	= Mathf.Clamp01( volume );
					if( volume <= 0f && to <= 0f )
					{
						source.Stop();
					}
				}
				
				/// <summary>
				/// Immediate variant for untracked sources: it stops the source whenever the scaled
				/// volume is zero or below, including when the global volume is zero.
				/// </summary>
				public static void SetVolume( AudioSource source, float volume, float multiplicator )
				{
					volume *= multiplicator;
					source.volume = Mathf.Clamp01( volume );
					if( volume <= 0f )
					{
						source.Stop();
					}
				}
				
				/// <summary>
				/// Returns true once the fade is complete so the caller drops it; the last step
				/// writes exactly 'to'.
				/// </summary>
				public bool Update( float dt )
				{
					time += dt * speed;
					if( time >= 1f )
					{
						SetVolume( to );
						return true;
					}
					else
					{
						SetVolume( from + ( to - from ) * time );
					}

					return false;
				}
			}
			
			/// <summary>
			/// Reciprocal of m_globalVolume, used to turn a source's actual volume back into a
			/// value at mixer level; 1000000 is used at zero volume so nothing divides by zero.
			/// </summary>
			private float				m_globalVolume;
			private float				m_globalVolume1;
			private bool				m_mute;
			private List<Source>		m_sources = new List<Source>( 16 );
			
			public void SetGlobalVolume( float volume )
			{
				m_globalVolume	= volume;
				m_globalVolume1	= volume > 0f ? 1f / volume : 1000000f;
				foreach( Source s in m_sources )
				{
					s.globalVolume = m_globalVolume;
					// Update(0) rewrites each tracked source at its current fade point with the
					// new scale.
					s.Update( 0f );
				}
			}

			/// <summary>
			/// Reports the seconds left in the source's fade and its target. Example: time 0.25 at
			/// speed 2, a 0.5 s fade, gives (1 - 0.25) / 2 = 0.375 s.
			/// </summary>
			public bool GetTargetParams( AudioSource source, ref float targetTime, ref float targetValue )
			{
				int		index	= GetIndex( source );
				if( index < 0 )
				{
					return false;
				}
				Source	s		= m_sources[ index ];

				targetTime		= Mathf.Clamp01( 1f - s.time ) / s.speed;
				targetValue		= s.to;
				return true;
			}

			/// <summary>
			/// A duration of zero or less sets the volume at once and drops any fade on the source;
			/// otherwise a tracked fade starts, or restarts, from the source's current level.
			/// </summary>
			public void Set( AudioSource source, float targetVolume, float duration )
			{
				if( !source )	return;
				// New and reused sources take on the current mute state.
				source.mute = m_mute;

				int		index	= GetIndex( source );
				if( duration <= 0f )
				{
					Source.SetVolume( source, targetVolume, m_globalVolume );
					// Only audible sources are started, so a target of zero leaves the source
					// stopped.
					if( source.volume > 0f && !source.isPlaying )
						source.Play();
					if( index >= 0 )
						Remove( index );
					return;
				}

				Source	s		= null;
				if( index >= 0 )
				{
					s			= m_sources[ index ];
				}
				else
				{
					s			= new Source();
					s.source	= source;
					s.globalVolume		= m_globalVolume;
					m_sources.Add( s );
				}

				// Dividing out the global volume keeps the fade continuous: with global 0.5 and a
				// source at 0.25, 'from' becomes 0.5, which SetVolume scales back to 0.25.
				s.from			= Mathf.Clamp01( s.source.volume * m_globalVolume1 );
				s.to			= targetVolume;
				s.time			= 0f;
				// Durations under 0.001 s are raised to it, which caps speed at 1000 so the fade
				// completes on the next update.
				s.speed			= 1.0f / ( duration > 0.001f ? duration : 0.001f );
				s.SetVolume( s.from );
				if( !s.source.isPlaying )
					s.source.Play();
			}

			public void Remove( AudioSource source )
			{
				if( !source )	return;

				int index = GetIndex( source );
				if( index < 0 )
				{
					return;
				}
				Remove( index );
			}
			
			/// <summary>
			/// Forgets every fade without touching volumes, so sources in the middle of a fade keep
			/// their current level.
			/// </summary>
			public void RemoveAll()
			{
				m_sources.Clear();
			}

			/// <summary>
			/// Also mutes the active positional sounds, which can include sources whose fade has
			/// already finished and left this list.
			/// </summary>
			public void Mute( bool mute )
			{
				m_mute = mute;
				foreach( Source s in m_sources )
				{
					s.source.mute = mute;
				}
				foreach( Game3DSound s in m_game3DSounds )
				{
					s.source.mute = mute;
				}
			}

			public void ManualUpdate( float dt )
			{
				// Walks backwards because Remove swaps the last entry into the freed index; that
				// entry has already been updated, so each fade advances once per call.
				for( int i = m_sources.Count - 1; i >= 0; --i )
				{
					if( !m_sources[ i ].Update( dt ) )	continue;
					Remove( i );
				}
			}
			
			private int GetIndex( AudioSource source )
			{
				for( int i = 0, e = m_sources.Count; i < e; ++i )
				{
					if( m_sources[ i ].source == source )
					{
						return i;
					}
				}
				return -1;
			}
			/// <summary>
			/// Swap-with-last removal in constant time; the list does not keep its order.
			/// </summary>
			public void Remove( int index )
			{
				m_sources[ index ] = m_sources[ m_sources.Count - 1 ];
				m_sources.RemoveAt( m_sources.Count - 1 );
			}
		}

		static private bool					m_initialized	= false;
		
		/// <summary>
		/// Builds the persistent audio objects once, and later calls return at once. The mixer
		/// receives the stored volume and mute state, so settings made before Init take effect.
		/// </summary>
		static public void Init()
		{
			if( m_initialized )
				return;
			
			m_gameObject = new GameObject( "@sound" );
			Object.DontDestroyOnLoad( m_gameObject );
			
			GameObject listener_obj = new GameObject( "@sound_listener" );
			Object.DontDestroyOnLoad( listener_obj );
			m_listener = listener_obj.AddComponent<AudioListener>();
			
			GameObject soundObject	= new GameObject( "@sound" );
			soundObject.transform.parent = m_gameObject.transform;
			m_soundSource = soundObject.AddComponent<AudioSource>();
			m_soundSource.playOnAwake	= false;
			m_soundSource.volume		= 1f;
			m_soundSource.mute			= !m_soundEnabled;
			
			m_mixer = new VolumeMixer();
			m_mixer.SetGlobalVolume( m_soundVolume );
			m_mixer.Mute( !m_soundEnabled );
			
			m_music.Init( m_gameObject );
			
			m_initialized		= true;
		}

		static public bool soundEnabled
		{
			get							{ return m_soundEnabled; }
			set
			{
				m_soundEnabled		= value;
				
				// Before Init only the flag is stored, and Init applies it.
				if( !m_initialized )	return;
				
				m_soundSource.mute	= !m_soundEnabled;
				m_mixer.Mute( !m_soundEnabled );
			}
		}

		static public float soundVolume
		{
			get							{ return m_soundVolume; }
			set
			{
				m_soundVolume = Mathf.Clamp01( value );
				if( !m_initialized )	return;
				m_mixer.SetGlobalVolume( m_soundVolume );
			}
		}
		
		static public bool musicEnabled
		{
			get							{ return m_music.musicEnabled; }
			// Before Init the value is not stored at all, unlike soundEnabled.
			set { if (!m_initialized) return; m_music.musicEnabled = value; }
		}

		static public float musicVolume
		{
			get							{ return m_music.musicVolume; }
			set { if (!m_initialized) return; m_music.musicVolume = value; }
		}
		
		static public bool isMusicPlaying
		{
			get							{ return m_music.isPlaying; }
		}

		
        /// <summary>
        /// Moves the single listener that positional sources are heard relative to.
        /// </summary>
        static public void SetListenerPos( Vector3 pos, Quaternion rot )
        {
			if( !m_initialized )	return;
            m_listener.transform.position = pos;
            m_listener.transform.rotation = rot;
        }
		
		/// <summary>
		/// Layers a 2D one-shot on the shared source at the global sound volume; while sound is
		/// disabled the request is dropped rather than muted.
		/// </summary>
		static public void PlaySound( AudioClip clip )
		{
			if( !m_initialized || !m_soundEnabled )							return;
			if( !clip )												return;

			m_soundSource.PlayOneShot( clip, m_soundVolume );
		}

		/// <summary>
		/// Queues a caller-owned source for admission on the next ManualUpdate, after cancelling
		/// and stopping any earlier registration of it. Volume 0 keeps it silent; it is not started
		/// here, because the mixer starts it when it is admitted.
		/// </summary>
		static public void PlayGame3DSoundClip( AudioSource sound, AudioClip clip, bool loop, int priority )
		{
			if( !m_initialized || !m_soundEnabled )							return;
			if( !sound || !clip )	return;
			
			RemoveGame3DSound( sound );
			
			sound.volume = 0f;
			sound.clip = clip;
			sound.time = 0f;
			sound.loop = loop;
			
			Game3DSound s = new Game3DSound();
			s.source = sound;
			s.priority = priority;
			
			m_waitingGame3DSounds.Add( s );
		}
		
		/// <summary>
		/// Hard removal: unregisters the source from both lists and the mixer and stops it at once.
		/// Each loop breaks after its first match because the swap removal shifts the indexes being
		/// walked.
		/// </summary>
		static public void RemoveGame3DSound( AudioSource sound )
		{
			if( !m_initialized )	return;
			if( !sound ) return;
			for( int i = 0, e = m_game3DSounds.Count; i < e; ++i )
			{
				if( m_game3DSounds[ i ].source != sound ) continue;
				
				RemoveGame3DSoundByIndex( i );
				
				break;
			}
			for( int i = 0, e = m_waitingGame3DSounds.Count; i < e; ++i )
			{
				if( m_waitingGame3DSounds[ i ].source != sound ) continue;
				
				RemoveWaitingSound( i );
				
				break;
			}

			m_mixer.Remove( sound );
			sound.Stop();
		}
		
		/// <summary>
		/// Soft removal: unregisters the source but leaves it playing and hands it to
		/// FadeMixerSound, whose fade to zero stops it.
		/// </summary>
		static public void RemoveGame3DSound( AudioSource sound, float fade )
		{
			if( !m_initialized )	return;
			if( !sound ) return;

			for( int i = 0, e = m_game3DSounds.Count; i < e; ++i )
			{
				Game3DSound s = m_game3DSounds[ i ];
				if( s.source != sound ) continue;
				
				RemoveGame3DSoundByIndex( i );
				
				break;
			}
			for( int i = 0, e = m_waitingGame3DSounds.Count; i < e; ++i )
			{
				if( m_waitingGame3DSounds[ i ].source != sound ) continue;
				
				RemoveWaitingSound( i );

				break;
			}

			if( sound.isPlaying )
				FadeMixerSound( sound, fade );
		}

		/// <summary>
		/// Stops the active sounds, drops queued requests and forgets every mixer fade.
		/// </summary>
		static public void RemoveAllGame3DSounds()
		{
			if( !m_initialized )	return;

			foreach( Game3DSound s in m_game3DSounds )
			{
				s.source.Stop();
			}
			m_game3DSounds.Clear();
			m_waitingGame3DSounds.Clear();
			m_mixer.RemoveAll();
		}
		
		static public void PlayGameSound( AudioClip clip )
		{
			if( !m_initialized || !m_soundEnabled )							return;
			if( !clip )												return;

			m_soundSource.PlayOneShot( clip, m_soundVolume );
		}
		
		
		/// <summary>
		/// Pauses music, while positional and mixer-tracked sources are only muted and not paused,
		/// so they keep advancing.
		/// </summary>
		static public void Pause( bool pause )
		{
			if( !m_initialized )	return;
			m_music.Pause( pause );
			m_mixer.Mute( pause );
		}

		/// <summary>
		/// Pauses only the active positional sounds and, through m_game3DSoundsPaused, freezes
		/// their queue and mixer fades; music is unaffected.
		/// </summary>
		static public void PauseAllGame3DSounds()
		{
			if( !m_initialized )	return;
			m_game3DSoundsPaused = true;
			foreach( Game3DSound s in m_game3DSounds )
			{
				s.source.Pause();
			}
		}

		static public void UnpauseAllGame3DSounds()
		{
			if( !m_initialized )	return;
			m_game3DSoundsPaused = false;
			foreach( Game3DSound s in m_game3DSounds )
			{
				s.source.Play();
			}
		}
		

		static public void PlayMusic( AudioClip music, bool loop, float fadeTime )
		{
			if( !m_initialized )	return;
			m_music.PlayMusic( music, loop, fadeTime );
		}

		static public void SetMusicVolumeMultiplier( float multiplier )
		{
			if( !m_initialized )	return;
			m_music.SetMusicVolumeMultiplier( multiplier );
		}

		static public void FadeMusic( float fadeTime )
		{
			if( !m_initialized )	return;
			m_music.FadeMusic( fadeTime );
		}

		static public void StopMusic()
		{
			if( !m_initialized )	return;
			m_music.StopMusic();
		}
		
		/// <summary>
		/// dt drives mixer fades and positional admission, and crossfadeDT drives music fades on
		/// its own.
		/// </summary>
		static public void ManualUpdate( float dt, float crossfadeDT )
		{
			if( !m_initialized )	return;
			
			if( !m_game3DSoundsPaused )
			{
				m_mixer.ManualUpdate( dt );

				int		min_prior	= int.MaxValue;
				Game3DSound		min_sound	= null;
				
				// Clearing
				for( int i = m_game3DSounds.Count - 1; i >= 0; --i )
				{
					// Drops finished sounds to free slots and finds the lowest priority still
					// playing, walking backwards because removal swaps the last entry in.
					Game3DSound s = m_game3DSounds[ i ];
					if( !s.source.isPlaying )
					{
						RemoveGame3DSoundByIndex( i );
						continue;
					}
					if( s.priority < min_prior )
					{
						min_prior = s.priority;
						min_sound = s;
					}
				}

				// Admits waiting requests highest priority first; on equal priorities the earliest
				// in the list wins, because only a strictly higher priority replaces the current
				// pick.
				while( m_waitingGame3DSounds.Count > 0 )
				{
					int		search_index = -1;
					int		search_prior = int.MinValue;
					for( int i = 0, e = m_waitingGame3DSounds.Count; i < e; ++i )
					{
						Game3DSound s = m_waitingGame3DSounds[ i ];
						if( s.priority <= search_prior ) continue;
						search_index = i;
						search_prior = s.priority;
					}
					
					if( search_index == -1 ) break;

					Game3DSound new3Dsound = m_waitingGame3DSounds[ search_index ];
					RemoveWaitingSound( search_index );

					// A free slot takes the request at full volume immediately.
					if( m_game3DSounds.Count < MAX_3D_SOUND )
					{
						AddGame3DSound( new3Dsound, 1.0f, DEFAULT_CROSSFADE_IN );
						continue;
					}

					// min_sound is cleared after each replacement, so the lowest active priority
					// is searched again.
					if( min_sound == null )
					{
						min_prior = int.MaxValue;
						foreach( Game3DSound s in m_game3DSounds )
						{
							if( s.priority >= min_prior )	continue;
							min_prior	= s.priority;
							min_sound	= s;
						}
						
						if( min_sound == null ) break;
					}

					// Requests are taken in falling priority, so once one fails to outrank the
					// weakest active sound none of the rest can, and the Clear below drops them.
					// Example: active 5, 2, 7, 3 and waiting 4, 1: 4 replaces 2, the minimum
					// becomes 3, and 1 is dropped.
					if( search_prior <= min_prior ) break;

					// The displaced source keeps playing while it fades out; its slot is reused in
					// place for the new source at full volume.
					FadeMixerSound( min_sound.source, Sound.DEFAULT_CROSSFADE_OUT );
					min_sound.priority = new3Dsound.priority;
					min_sound.source = new3Dsound.source;
					m_mixer.Set( min_sound.source, 1f, 0f );
					min_sound = null;
				}
				
				m_waitingGame3DSounds.Clear();
			}
			
            m_music.ManualUpdate( crossfadeDT );
		}
		
		/// <summary>
		/// Starts the source through the mixer, then counts it as active.
		/// </summary>
		static private void AddGame3DSound( Game3DSound s, float volume, float fadeTime )
		{
            m_mixer.Set( s.source, volume, fadeTime );
			m_game3DSounds.Add( s );
		}
		
		/// <summary>
		/// Swap-with-last removal; a caller walking the list must go backwards or stop after it
		/// removes an entry.
		/// </summary>
		static private void RemoveGame3DSoundByIndex( int index )
		{
			m_game3DSounds[ index ] = m_game3DSounds[ m_game3DSounds.Count - 1 ];
			m_game3DSounds.RemoveAt( m_game3DSounds.Count - 1 );
		}
		
		static private void RemoveWaitingSound( int index )
		{
			m_waitingGame3DSounds[ index ] = m_waitingGame3DSounds[ m_waitingGame3DSounds.Count - 1 ];
			m_waitingGame3DSounds.RemoveAt( m_waitingGame3DSounds.Count - 1 );

		}
		
		/// <summary>
		/// Starts a fade to zero unless the source is already fading to zero and will get there
		/// within fadeTime, so a shorter fade in progress is not lengthened. Example: 0.3 s left to
		/// silence with fadeTime 0.8 leaves the source alone.
		/// </summary>
		static private void FadeMixerSound( AudioSource source, float fadeTime )
		{
			float targetTime		= 0f;
			float targetValue		= 0f;
			bool hasSound			= m_mixer.GetTargetParams( source, ref targetTime, ref targetValue );
			
			if( !hasSound || targetValue > 0f || targetTime > fadeTime )
			{
				m_mixer.Set( source, 0f, fadeTime );
			}
		}
    }
}

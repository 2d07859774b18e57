/*
 * Static audio layer that owns a persistent root holding a 2D one-shot source, a separate listener
 * object, a music player and a volume fader. Initialize must run first; until then most calls
 * return without effect. 2D clips play at once as one-shots. 3D sounds are queued by Play3D and
 * admitted in Update, which keeps at most m_max3DSounds tracked and lets a higher-priority request
 * displace the lowest-priority one. VolumeFader ramps per-source volumes scaled by the sound
 * volume, and MusicPlayer fades the current track out before switching clips; Update drives both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace evvevan {
    public class Sound
    {
        /// <summary>
        /// Cap on tracked 3D sounds; once it is reached, a new request must outrank the
        /// lowest-priority playing sound to be heard.
        /// </summary>
        private const int m_max3DSounds = 4;
        /// <summary>
        /// Volume given to a queued 3D source, so it stays silent until Update admits it and the
        /// fader sets its real volume.
        /// </summary>
        private const float m_ceil3DVolume = 0f;
        /// <summary>
        /// Seconds over which a displaced 3D sound fades to zero before it stops.
        /// </summary>
        private const float m_fadeOutAs3DSound = 0.8f;

        /// <summary>
        /// Root marked to survive scene loads; the 2D source lives under it, and so does the music
        /// source.
        /// </summary>
        private static GameObject _gameTone = null;
        private static AudioListener _listener = null;
        private static AudioSource _audioSource = null;
        /// <summary>
        /// Both settings can be changed before Initialize, which then applies them.
        /// </summary>
        private static bool m_soundEnabled = true;
        private static float m_soundVolume = 1.0f;

        private static MusicPlayer m_musicController = new MusicPlayer();
        private static VolumeFader m_backgroundController = null;

        /// <summary>
        /// 3D sounds currently admitted. Order carries no meaning, because removals swap the last
        /// element into the gap.
        /// </summary>
        private static List<Game3DSound> m_playingSounds = new List<Game3DSound>(m_max3DSounds);
        /// <summary>
        /// Requests queued since the last Update; Update empties this list every time it runs
        /// unpaused.
        /// </summary>
        private static List<Game3DSound> sound3DWaitingToPlay = new List<Game3DSound>(64);

        /// <summary>
        /// While true, Update skips the 3D fader and admission but still advances the music.
        /// </summary>
        private static bool m_gamePaused = false;

        private static bool m_soundInitialized = false;

        /// <summary>
        /// Safe to call repeatedly; only the first call builds objects. The 2D source stays at
        /// volume 1 because each one-shot passes m_soundVolume as its own scale.
        /// </summary>
        public static void Initialize()
        {
            if (m_soundInitialized) return;

            _gameTone = new GameObject(StringTable.GetString432());
            GameObject.DontDestroyOnLoad(_gameTone);

            GameObject listener = new GameObject(StringTable.GetString433());
            GameObject.DontDestroyOnLoad(listener);
            _listener = listener.AddComponent<AudioListener>();

            GameObject source = new GameObject(StringTable.GetString432());
            source.transform.parent = _gameTone.transform;
            _audioSource = source.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.volume = 1;
            _audioSource.mute = !m_soundEnabled;

            m_backgroundController = new VolumeFader();
            m_backgroundController.SetVolumeMultiplier(m_soundVolume);
            m_backgroundController.Mute(!m_soundEnabled);

            m_musicController.Init(_gameTone);

            m_soundInitialized = true;
        }

        public static bool soundEnabled
        {
            get { return m_soundEnabled; }
            // The flag is always stored but reaches the sources only after Initialize.
            set 
            {
                m_soundEnabled = value;
                if (!m_soundInitialized) return;
                
                _audioSource.mute = !m_soundEnabled;
                m_backgroundController.Mute(!m_soundEnabled);
            }
        }

        public static float soundVolume
        {
            get { return m_soundVolume; }
            set
            {
                // Clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0. The fader rescales tracked
                // sources right away.
                m_soundVolume = Math.Min(Math.Max(value, 0f), 1f);
                if (!m_soundInitialized) return;

                m_backgroundController.SetVolumeMultiplier(m_soundVolume);
            }
        }

        public static bool musicEnabled
        {
            get { return m_musicController.IsEnabled(); }
            // Unlike the sound settings, a value set before Initialize is dropped rather than
            // stored.
            set
            {
                if (m_soundInitialized)
                {
                    m_musicController.SetEnabled(value);
                }
            }
        }

        public static float musicVolume
        {
            get { return m_musicController.GetVolume(); }
            set
            {
                if (m_soundInitialized)
                {
                    m_musicController.SetVolume(value);
                }
            }
        }

        public static bool isMusicPlaying
        {
            get { return m_musicController.IsMusicPlaying(); }
        }

        public static void SetListenerPos(Vector3 pos, Quaternion rot)
        {
            if (!m_soundInitialized) return;

            _listener.transform.position = pos;
            _listener.transform.rotation = rot;
        }

        /// <summary>
        /// Skips a null or destroyed clip via Unity's bool conversion, and does nothing while sound
        /// is disabled.
        /// </summary>
        public static void PlaySound(AudioClip clip)
        {
            if (!m_soundInitialized || !m_soundEnabled || !clip) return;

            _audioSource.PlayOneShot(clip, m_soundVolume);
        }

        /// <summary>
        /// Queues the source rather than playing it; Update decides by priority whether it gets a
        /// slot. A larger priority number wins.
        /// </summary>
        public static void Play3D(AudioSource sound, AudioClip clip, bool loop, int priority)
        {
            if (!m_soundInitialized || !m_soundEnabled) return;
            if (!sound || !clip) return;

            Stop3D(sound);   //don't play same 3D sound in a same time.

            // Volume 0 and time 0 keep the source silent and restart the clip from the beginning
            // once it is admitted.
            sound.volume = m_ceil3DVolume;
            sound.clip = clip;
            sound.time = 0;
            sound.loop = loop;

            Game3DSound entry = new Game3DSound();
            entry.source = sound;
            entry.priority = priority;
            sound3DWaitingToPlay.Add(entry);
        }

        /// <summary>
        /// Removes the source from both lists and from the fader, then stops it. Each search stops
        /// at the first match, which is enough because Play3D always clears a source before
        /// queueing it again.
        /// </summary>
        public static void Stop3D(AudioSource sound)
        {
            if (!m_soundInitialized) return;

            if (!sound) return;

            //remove from playing list first
            for (int i = 0, max = m_playingSounds.Count; i < max; ++i)
            {
                if (m_playingSounds[i].source == sound)
                {
                    RemoveFromPlayingSoundListAt(i);
                    break;
                }
            }

            //remove from waiting to play list
            for (int i = 0, max = sound3DWaitingToPlay.Count; i < max; ++i)
            {
                if (sound3DWaitingToPlay[i].source == sound)
                {
                    RemoveFromWaitingSoundListAt(i);
                    break;
                }
            }

            //remove from cross fade list
            m_backgroundController.RemoveFromCrossFader(sound);

            //stop the audio
            sound.Stop();
        }

        /// <summary>
        /// Unlike Stop3D, this leaves the fader entry in place so FadeSound can reuse it. The fade
        /// ends in a stop once the level reaches zero. A source that is not playing is just dropped
        /// from the lists.
        /// </summary>
        public static void FadeOut3D(AudioSource sound, float fade)
        {
            if (!m_soundInitialized) return;
            if (!sound) return;


            //remove from playing list first
            for (int i = 0, max = m_playingSounds.Count; i < max; ++i)
            {
                Game3DSound s = m_playingSounds[i];
                if (s.source == sound)
                {
                    RemoveFromPlayingSoundListAt(i);
                    break;
                }
            }

            //remove from waiting to play list
            for (int i = 0, max = sound3DWaitingToPlay.Count; i < max; ++i)
            {
                if (sound3DWaitingToPlay[i].source == sound)
                {
                    RemoveFromWaitingSoundListAt(i);
                    break;
                }
            }

            if (sound.isPlaying)
            {
                FadeSound(sound, fade);
            }
        }

        /// <summary>
        /// Stops the admitted sources, then empties both lists and every running fade.
        /// </summary>
        public static void RemoveAllGame3DSounds()
        {
            if (!m_soundInitialized) return;

            foreach (Game3DSound s in m_playingSounds)
            {
                s.source.Stop();
            }

            m_playingSounds.Clear();
            sound3DWaitingToPlay.Clear();
            m_backgroundController.RemoveAllFromCrossFader();
        }

        public static void PlayGameSound(AudioClip clip)
        {
            if (!m_soundInitialized || !m_soundEnabled) return;
            if (!clip) return;

            _audioSource.PlayOneShot(clip, m_soundVolume);
        }

        /// <summary>
        /// Pauses the music and mutes both fader-tracked and admitted 3D sources; the 2D one-shot
        /// source is not touched.
        /// </summary>
        public static void Pause(bool pause)
        {
            if (!m_soundInitialized) return;

            m_musicController.PauseMusic(pause);
            m_backgroundController.Mute(pause);
        }

        /// <summary>
        /// The sources are paused, not stopped, so UnpauseAllGame3DSounds can resume them with
        /// Play; the waiting list is untouched.
        /// </summary>
        public static void PauseAllGame3DSounds()
        {
            if (!m_soundInitialized) return;

            m_gamePaused = true;

            foreach (Game3DSound s in m_playingSounds)
            {
                s.source.Pause();
            }
        }

        public static void UnpauseAllGame3DSounds()
        {
            if (!m_soundInitialized) return;

            m_gamePaused = false;
            
            foreach (Game3DSound s in m_playingSounds)
            {
                s.source.Play();
            }
        }

        /// <summary>
        /// Before Initialize the request is ignored.
        /// </summary>
        public static void PlayMusic(AudioClip music, bool loop, float fadeTime)
        {
            if (m_soundInitialized)
            {
                m_musicController.PlayMusic(music, loop, fadeTime);
            }
        }

        public static void SetMusicVolumeMultiplier(float multiplier)
        {
            if (m_soundInitialized)
            {
                m_musicController.SetFadeMultiplier(multiplier);
            }
        }

        public static void FadeMusic(float fadeTime)
        {
            if (m_soundInitialized)
            {
                m_musicController.FadeMusic(fadeTime);
            }
        }

        /// <summary>
        /// Stops the track at once and cancels any fade in progress.
        /// </summary>
        public static void StopMusic()
        {
            if (m_soundInitialized)
            {
                m_musicController.FadeMusicImmediate();
            }
        }

        /// <summary>
        /// Takes separate time steps: dt drives the 3D fades and crossfadeDT drives the music.
        /// </summary>
        public static void Update(float dt, float crossfadeDT)
        {
            if (!m_soundInitialized)
            {
                return;
            }

            if (!m_gamePaused)
            {
                m_backgroundController.Update(dt);

                //remove ended sounds
                int currMaxPriority = int.MaxValue;
                Game3DSound currMaxPrioritySound = null;
                // Walks backwards because a removal swaps the last element into slot i, and that
                // element has then already been checked.
                for (int i = m_playingSounds.Count - 1; i >= 0; --i)
                {
                    Game3DSound obj = m_playingSounds[i];
                    if (!obj.source.isPlaying)
                    {
                        RemoveFromPlayingSoundListAt(i);
                    } else if (obj.priority < currMaxPriority) {
                        currMaxPriority = obj.priority;
                        currMaxPrioritySound = obj;
                    }
                }

                //add max priority sounds
                while (sound3DWaitingToPlay.Count > 0)
                {
                    int maxPriorityIndex = -1;
                    int maxPriority = int.MinValue;

                    //find a sound with max priority
                    for (int i = 0, max = sound3DWaitingToPlay.Count; i < max; ++i)
                    {
                        Game3DSound obj = sound3DWaitingToPlay[i];
                        // Strict comparison against int.MinValue means an entry whose priority is
                        // int.MinValue is never chosen, which is the only way maxPriorityIndex
                        // stays -1.
                        if (obj.priority > maxPriority)
                        {
                            maxPriorityIndex = i;
                            maxPriority = obj.priority;
                        }
                    }

                    if (maxPriorityIndex == -1) break;

                    Game3DSound new3Dsound = sound3DWaitingToPlay[maxPriorityIndex];

                    // Removed before the slot check, so a request that cannot be placed is simply
                    // gone.
                    RemoveFromWaitingSoundListAt(maxPriorityIndex);

                    //is space enough?
                    if (m_playingSounds.Count < m_max3DSounds)
                    {
                        // A free slot admits the sound at full volume with no fade. The fader's
                        // zero-time path sets the volume and starts the source if it is audible.
                        AddPlayingSoundToList(new3Dsound, 1f, 0);//to loud
                    }
                    else
                    {
                        // Rescans after each replacement, because the reused object now holds the
                        // new sound.
                        if (currMaxPrioritySound == null)
                        {
                            currMaxPriority = int.MaxValue;
                            foreach (Game3DSound playing in m_playingSounds)
                            {
                                if (playing.priority < currMaxPriority)
                                {
                                    currMaxPriority = playing.priority;
                                    currMaxPrioritySound = playing;
                                }
                            }

                            if (currMaxPrioritySound == null) break;
                        }

                        //only a sound of lower priority gets replaced
                        if (maxPriority <= currMaxPriority) break;

                        //try to replace 
                        FadeSound(currMaxPrioritySound.source, m_fadeOutAs3DSound);
                        // Reuses the displaced slot in place: with playing priorities 3, 5, 1 and
                        // 2 and a waiting 4, the slot with priority 1 gets the new source and
                        // priority 4. The old source keeps fading in the fader, no longer tracked
                        // here.
                        currMaxPrioritySound.priority = new3Dsound.priority;
                        currMaxPrioritySound.source = new3Dsound.source;
                        m_backgroundController.AddToCrossFader(currMaxPrioritySound.source, 1f, 0f);//to loud
                        currMaxPrioritySound = null;
                    }
                }
                // Anything left after a break is discarded rather than kept for the next frame.
                sound3DWaitingToPlay.Clear();
            }

            m_musicController.Update(crossfadeDT);
        }
        

        /// <summary>
        /// Swap-remove in constant time; list order is not kept.
        /// </summary>
        static void RemoveFromWaitingSoundListAt(int index)
        {
            sound3DWaitingToPlay[index] = sound3DWaitingToPlay[sound3DWaitingToPlay.Count - 1];
            sound3DWaitingToPlay.RemoveAt(sound3DWaitingToPlay.Count - 1);
        }

        /// <summary>
        /// Registers the source with the fader before tracking it, so its volume and mute state are
        /// set before it counts as playing.
        /// </summary>
        static void AddPlayingSoundToList(Game3DSound s, float volume,float fadeTime)
        {
            m_backgroundController.AddToCrossFader(s.source, volume, fadeTime);

            m_playingSounds.Add(s);
        }

        static void RemoveFromPlayingSoundListAt(int index)
        {
            m_playingSounds[index] = m_playingSounds[m_playingSounds.Count - 1];
            m_playingSounds.RemoveAt(m_playingSounds.Count - 1);
        }

        /// <summary>
        /// Fades a source to zero over fadeTime. An existing fade is kept if it already heads to
        /// zero and ends no later: with 0.3 s left and 0.8 s requested, the shorter fade stays.
        /// </summary>
        static void FadeSound(AudioSource source, float fadeTime)
        {
            //keep the current fade if it already goes to zero volume and ends no later
            bool changeFading = true;

            float remainingTime;
            float targetVolume;

            bool foundInFader = m_backgroundController.TryToGetCurrenVolumeInFader(source, out remainingTime, out targetVolume);
            if (foundInFader)
            {
                if (targetVolume <= 0f && remainingTime <= fadeTime)
                {
                    changeFading = false;
                }
            }

            if (changeFading)
            {
                m_backgroundController.AddToCrossFader(source, 0f, fadeTime);
            }
        }

        /// <summary>
        /// Owns one AudioSource under the root. A track change with a fade first fades the current
        /// clip out; Update then stops it and starts the queued clip, so the two never overlap.
        /// m_hasMusic says whether the source holds a clip meant to be playing, and m_crossFading
        /// whether a fade-out is running.
        /// </summary>
        private class MusicPlayer
        {
            AudioSource m_audioSource;
            bool m_hasMusic;
            AudioClip m_newClip;
            bool m_loop;
            bool m_crossFading;
            float m_fadeTime;
            float m_timeSinceFading;
            bool m_enabled=true;
            float m_musicVolume=1;
            float m_fadeMultiplier=1;

            internal void Init(GameObject parent)
            {
                GameObject musicTone = new GameObject(StringTable.GetString434());
                if (parent)
                {
                    musicTone.transform.parent = parent.transform;
                }

                musicTone.AddComponent<AudioSource>();
                // Gets the component just added through the GameObject's audio shortcut property.
                m_audioSource = musicTone.audio;
                m_audioSource.playOnAwake = false;
            }

            public bool IsEnabled()
            {
                return m_enabled;
            }

            /// <summary>
            /// With a clip loaded, turning music off pauses it and turning it on resumes it; with
            /// no clip, only the flag changes.
            /// </summary>
            public void SetEnabled(bool enable)
            {
                if (m_enabled == enable) return;
                
                m_enabled = enable;

                if(!m_hasMusic) return;

                if (m_enabled)
                {
                    m_audioSource.Play();
                    return;
                }

                m_audioSource.Pause();
            }

            public float GetVolume()
            {
                return m_musicVolume;
            }
            public void SetVolume(float newVolume)
            {
                // Clamped to 0..1, and an unchanged value skips the volume update.
                float v = Mathf.Clamp01(newVolume);
                if (v == m_musicVolume) return;
                m_musicVolume = v;
                UpdateVolume();
            }

            public bool IsMusicPlaying()
            {
                return m_hasMusic && m_audioSource && m_audioSource.isPlaying;
            }

            /// <summary>
            /// Unpausing resumes only while music is enabled, so a disabled player stays silent
            /// after a game pause.
            /// </summary>
            public void PauseMusic(bool pause){
                if (!m_hasMusic) return;

                if (pause)
                {
                    m_audioSource.Pause();
                }
                else
                {
                    if (m_enabled)
                    {
                        m_audioSource.Play();
                    }
                }
            }

            public void PlayMusic(AudioClip newMusic, bool doesLoop, float fadeTime)
            {
                if (!newMusic) return;

                // With nothing audible there is nothing to fade out, so the switch happens at
                // once.
                if (!this.IsMusicPlaying())
                { 
                    fadeTime=0;
                }

                // The current clip keeps playing while it fades, and the new clip and loop flag
                // wait until Update finishes the fade.
                if (fadeTime > 0)
                {
                    //start fade
                    m_fadeTime = fadeTime;
                    m_timeSinceFading = 0;
                    m_crossFading = true;
                    m_newClip = newMusic;
                    m_loop = doesLoop;

                }
                else
                {
                    FadeMusicImmediate();//stop fading and the current music

                    m_newClip = null;
                    m_audioSource.clip = newMusic;
                    m_audioSource.loop = doesLoop;
                    m_audioSource.volume = m_musicVolume;
                    m_hasMusic = true;

                    // When music is disabled the clip is loaded but not started; SetEnabled(true)
                    // starts it later.
                    if (m_enabled)
                    {
                        m_audioSource.Play();
                    }
                }
            }


            /// <summary>
            /// Scales on top of the music volume: a multiplier of 0.5 with volume 0.8 gives 0.4
            /// outside a fade.
            /// </summary>
            public void SetFadeMultiplier(float multiplier)
            {
                m_fadeMultiplier = multiplier;
                this.UpdateVolume();
            }

            /// <summary>
            /// Fades the current track out over fadeTime. No clip follows unless an earlier
            /// PlayMusic fade has already queued one.
            /// </summary>
            public void FadeMusic(float fadeTime)
            {
                if (!m_hasMusic) return;

                m_fadeTime = fadeTime;
                m_timeSinceFading = 0;
                m_crossFading = true;
            }

            public void FadeMusicImmediate()
            {
                m_crossFading = false;

                if (!m_hasMusic) return;

                m_audioSource.Stop();
                m_hasMusic = false;
            }

            /// <summary>
            /// Fades stand still while music is disabled, since nothing here advances them. Once
            /// elapsed time reaches the fade time, the old clip stops and any queued clip starts at
            /// the music volume times the fade multiplier.
            /// </summary>
            public void Update(float dt){
    	
                if (!m_enabled) return;

                if (m_crossFading)
                {
                    m_timeSinceFading += dt;

                    if (m_timeSinceFading < m_fadeTime)
                    {
                        UpdateVolume();
                        return;
                    }

                    FadeMusicImmediate();

                    if (!m_newClip) return;

                    m_audioSource.clip = m_newClip;
                    m_audioSource.loop = m_loop;

                    m_audioSource.volume = m_musicVolume * m_fadeMultiplier;
                    m_audioSource.Play();

                    m_hasMusic = true;
                    m_newClip = null;

                }
    	    }

            /// <summary>
            /// During a fade the volume falls linearly from full to zero. At 0.5 s of a 2 s fade
            /// the factor is 1 - 0.5/2 = 0.75, so with volume 0.8 and multiplier 1 the source plays
            /// at 0.6.
            /// </summary>
            void UpdateVolume()
            {
                if (!m_hasMusic) return;

                if (!m_crossFading)
                {
                    m_audioSource.volume = m_musicVolume * m_fadeMultiplier;
                    return;
                }
                else
                {
                    float _percentage = 1 - m_timeSinceFading / m_fadeTime;
                    m_audioSource.volume = _percentage * m_musicVolume * m_fadeMultiplier;
                }
            }
        }

        /// <summary>
        /// Fields are mutable so Update can reuse a displaced slot in place.
        /// </summary>
        private class Game3DSound
        {
            public AudioSource source;
            public int priority;
        }

        /// <summary>
        /// Ramps the volumes of registered sources over time and scales every level by a shared
        /// multiplier that follows the sound volume. Each source has at most one FadeTrack, found
        /// by linear search, and Update drops tracks that have finished. The mute state covers
        /// tracked sources, the admitted 3D list and sources added later.
        /// </summary>
        private class VolumeFader
        {
            /// <summary>
            /// m_totalDurance holds the multiplier given to SetVolumeMultiplier. m_currDur holds
            /// its reciprocal, which turns an actual source volume back into an unscaled level.
            /// </summary>
            private float m_totalDurance;
            private float m_currDur;
            private bool m_mute;
            private List<FadeTrack> m_fader = new List<FadeTrack>(16);

            public void SetVolumeMultiplier(float multiplier)
            {
                m_totalDurance = multiplier;

                // A zero multiplier would divide by zero, so 1000000 is used instead;
                // AddToCrossFader then clamps any audible volume to a level of 1.
                m_currDur = m_totalDurance > 0 ? (1 / m_totalDurance) : 1000000f;

                // Existing tracks take the new multiplier and reapply their current level at once
                // through Update(0).
                for (int i = 0, max = m_fader.Count; i < max; ++i)
                {
                    m_fader[i].volumeMultiplier = m_totalDurance;
                    m_fader[i].Update(0);
                }
            }

            /// <summary>
            /// Remaining time is (1 - progress) divided by the rate, where the rate is 1/fadeTime.
            /// Halfway through a 0.8 s fade that gives 0.5 / 1.25 = 0.4 s. An untracked source
            /// returns false with both outputs set to zero.
            /// </summary>
            public bool TryToGetCurrenVolumeInFader(AudioSource source, out float remainingTime, out float targetVolume)
            {
                int idx = this.LookupIndex(source);
                if (idx < 0)
                {
                    remainingTime = 0;
                    targetVolume = 0;
                    return false;
                }

                FadeTrack item = m_fader[idx];
                remainingTime = Mathf.Clamp01(1f - item.currPercentage) / item.fadeDuration;
                targetVolume = item.volumeTo;

                return true;
            }

            /// <summary>
            /// A non-positive fadeTime sets the volume at once, starts the source if it is audible,
            /// and drops any fade running for it. Otherwise it restarts the existing track or
            /// creates a new one, ramping from the current level to toVolume, and starts the source
            /// if it was idle.
            /// </summary>
            public void AddToCrossFader(AudioSource source, float toVolume, float fadeTime)
            {
                if (!source) return;
                source.mute = m_mute;

                //try to find it;
                int idx = this.LookupIndex(source);

                if (fadeTime <= 0)
                {
                    FadeTrack.SetAndPlay(source, toVolume, m_totalDurance);

                    //play it if it is audible
                    if (source.volume > 0 && !source.isPlaying)
                    {
                        source.Play();
                    }

                    if (idx >= 0)
                    {
                        RemoveAt(idx);
                    }

                    return;
                }

                
                FadeTrack target = null;
                
                if (idx >= 0)
                {
                    target = m_fader[idx];
                }else{
                    target = new FadeTrack();
                    target.source = source;
                    target.volumeMultiplier = m_totalDurance;
                    m_fader.Add(target);
                }

                // The current volume already includes the multiplier, so it is divided back out.
                // With multiplier 0.5 and volume 0.3, volumeFrom is 0.6, and SetPercentage(0.6)
                // restores 0.3 with no jump.
                target.volumeFrom = Mathf.Clamp01(target.source.volume * m_currDur);
                target.volumeTo = toVolume;
                target.currPercentage = 0;

                // Stored as a rate of 1/fadeTime. Times below 0.001 s are raised to 0.001 s, which
                // caps the rate at 1000 per second.
                target.fadeDuration = 1 / (fadeTime > 0.001f ? fadeTime : 0.001f);

                target.SetPercentage(target.volumeFrom);
                if (!target.source.isPlaying)
                {
                    target.source.Play();
                }
            }

            public void RemoveFromCrossFader(AudioSource source)
            {
                if (!source) return;

                int idx = this.LookupIndex(source);

                if (idx < 0) return;

                this.RemoveAt(idx);
            }

            public void RemoveAllFromCrossFader()
            {
                m_fader.Clear();
            }

            /// <summary>
            /// Also mutes the outer class's admitted 3D sounds, which may include sources the fader
            /// no longer tracks.
            /// </summary>
            public void Mute(bool mute)
            {
                m_mute = mute;

                foreach (FadeTrack track in m_fader)
                {
                    track.source.mute = mute;
                }

                foreach (Game3DSound s in m_playingSounds)
                {
                    s.source.mute = mute;
                }
            }

            /// <summary>
            /// Walks backwards because RemoveAt moves the last track into the freed slot, and that
            /// track has then already been updated.
            /// </summary>
            public void Update(float dt)
            {
                for (int i = m_fader.Count - 1; i >= 0; --i)
                {
                    if (m_fader[i].Update(dt))
                    {
                        RemoveAt(i);
                    }
                }
            }

            #region helper method

            private int LookupIndex(AudioSource source)
            {
                for (int i = 0, max = m_fader.Count; i < max; ++i)
                {
                    if (m_fader[i].source == source)
                    {
                        return i;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Swap-remove in constant time; order is not kept.
            /// </summary>
            public void RemoveAt(int index)
            {
                m_fader[index] = m_fader[m_fader.Count - 1];
                m_fader.RemoveAt(m_fader.Count - 1);
            }

            /// <summary>
            /// Linear ramp for one source. currPercentage climbs from 0 to 1 at fadeDuration per
            /// second, the level moves from volumeFrom to volumeTo, and volumeMultiplier scales the
            /// result.
            /// </summary>
            private class FadeTrack
            {
                public AudioSource source;
                public float currPercentage;
                public float fadeDuration;
                public float volumeFrom;
                public float volumeTo;
                public float volumeMultiplier;

                /// <summary>
                /// Returns true once the fade is done, after snapping to volumeTo. With from 1, to
                /// 0 and rate 1.25, after 0.4 s the progress is 0.5 and the level is 0.5.
                /// </summary>
                public bool Update(float dt)
                {
                    currPercentage += dt * fadeDuration;
                    if (currPercentage >= 1f)
                    {
                        SetPercentage(volumeTo);
                        return true;
                    }
                    else
                    {
                        SetPercentage(volumeFrom + (volumeTo - volumeFrom) * currPercentage);
                    }

                    return false;
                }

                /// <summary>
                /// Applies the multiplier and clamps to 0..1. The source is stopped once its scaled
                /// level is at or below zero while the fade heads to zero, so fade-outs end in a
                /// stop.
                /// </summary>
                public void SetPercentage(float percentage)
                {
                    percentage *= volumeMultiplier;

                    source.volume = Mathf.Clamp01(percentage);

                    if (percentage <= 0 && volumeTo <= 0)
                    {
                        source.Stop();
                    }
                }

                /// <summary>
                /// Sets the scaled volume directly and stops a silent source; starting an audible
                /// one is left to AddToCrossFader.
                /// </summary>
                public static void SetAndPlay(AudioSource source, float percentage, float volumeMultiplier)
                {
                    percentage *= volumeMultiplier;

                    source.volume = Mathf.Clamp01(percentage);

                    if (percentage <= 0)
                    {
                        source.Stop();
                    }
                }
            }

            #endregion
        }
    }
}

/*
 * Drives a legacy Unity Animation component for one zombie. Init must run first: it registers one
 * weighted-random clip per action under a fixed name, layer and wrap mode, and every other method
 * returns early until it has. Idle and walk share layer 0, attack uses layer 1, hurt is additive
 * on layer 2 and both deaths use layer 3. m_inIdlePose marks a pose that was sampled while nothing
 * plays; Walk, Hurt and Die start idle first so the fade has a running source.
 */
using UnityEngine;

namespace dr
{
    public class ZombieAnimation
    {
        /// <summary>
        /// Set once SetIdlePose bakes the first idle frame; cleared when playback starts or the
        /// dead pose is set.
        /// </summary>
        private bool m_inIdlePose;
        private bool m_initialized;

        private Animation m_animation;

        /// <summary>
        /// Returns without setting m_initialized when anim is missing, which leaves every later
        /// call a no-op.
        /// </summary>
        public void Init(Animation anim, ZombieAnimations anims, float walkSpeedMultiplier)
        {
            if (!anim || anim == null || !anim)
                return;

            m_animation = anim;
            m_animation.wrapMode = WrapMode.Loop;

            anims.InitializeAnimations();

            AddAnimation(anims.GetRandomAnimation(anims._Idle), "idle", WrapMode.Loop, false, 0);
            AddAnimation(anims.GetRandomAnimation(anims._Walk), "walk", WrapMode.Loop, false, 0, walkSpeedMultiplier);
            AddAnimation(anims.GetRandomAnimation(anims._Attack), "attack", WrapMode.ClampForever, false, 1);
            AddAnimation(anims.GetRandomAnimation(anims._Hurt), "hurt", WrapMode.Once, true, 2);
            AddAnimation(anims.GetRandomAnimation(anims._Death), "death", WrapMode.Once, false, 3);
            AddAnimation(anims.GetRandomAnimation(anims._HeadShotDeath), "headShotDeath", WrapMode.Once, false, 3);

            m_initialized = true;
        }

        public void CacheAllAnimations()
        {
            if (!m_initialized)
                return;

            SetIdlePose();
        }

        public void SetIdlePose()
        {
            if (!m_initialized)
                return;

            m_animation.Stop();
            AnimationState state = m_animation["idle"];
            if (!state)
                return;

            // Evaluates idle at its first frame with full weight and then stops, so the bones keep
            // that pose without the clip running.
            state.normalizedTime = 0;
            state.enabled = true;
            state.weight = 1;
            m_animation.Sample();
            m_animation.Stop();
            m_inIdlePose = true;
        }

        public void SetDeadPose()
        {
            if (!m_initialized)
                return;

            m_animation.Stop();
            AnimationState state = m_animation["death"];
            if (!state)
                return;

            m_inIdlePose = false;
            // Normalized time 1 is the final frame, so the body is posed as at the end of the
            // death clip.
            state.normalizedTime = 1;
            state.enabled = true;
            state.weight = 1;
            m_animation.Sample();
            m_animation.Stop();
        }

        public void Idle()
        {
            if (!m_initialized)
                return;

            m_inIdlePose = false;

            m_animation.CrossFade("idle", .3f, PlayMode.StopSameLayer);
        }

        public void Walk()
        {
            if (!m_initialized)
                return;

            if(m_inIdlePose)
            {
                m_animation.Play("idle");
                m_inIdlePose = false;
            }

            // StopSameLayer fades out only layer-0 states such as idle; an attack on layer 1 keeps
            // playing.
            m_animation.CrossFade("walk", .8f, PlayMode.StopSameLayer);

            AnimationState state = m_animation["walk"];
            // Starts the loop at a random phase so several walkers do not step in lockstep.
            if (state)
                state.normalizedTime = Rand.Value;
        }

        public void Attack()
        {
            if (!m_initialized)
                return;

            m_inIdlePose = false;

            // Attack clamps on its last frame, so without this rewind a repeated attack would stay
            // at the end instead of replaying.
            AnimationState state = m_animation["attack"];
            if (state)
                state.normalizedTime = 0;

            m_animation.CrossFade("attack", .1f, PlayMode.StopSameLayer);
        }

        public void Hurt()
        {
            if (!m_initialized)
                return;

            if (m_inIdlePose)
            {
                m_animation.Play("idle");
                m_inIdlePose = false;
            }

            // Hurt is additive on its own layer, so it plays on top of the running locomotion or
            // attack rather than replacing it.
            m_animation.Play("hurt");
        }

        public void Die()
        {
            if (!m_initialized)
                return;

            if (m_inIdlePose)
            {
                m_animation.Play("idle");
                m_inIdlePose = false;
            }

            m_animation.CrossFade("death", 0.1f, PlayMode.StopSameLayer);
        }

        public void Die_HeadShot()
        {
            if (!m_initialized)
                return;

            m_inIdlePose = false;

            m_animation.CrossFade("headShotDeath", .1f, PlayMode.StopSameLayer);
        }

        public void Freeze()
        {
            if (!m_initialized)
                return;

            m_animation.Stop();
        }

        private void AddAnimation(ZombieAnimations.Animation anim, string name, WrapMode wrapMode, bool additive, int layer)
        {
            AddAnimation(anim, name, wrapMode, additive, layer, 1);
        }

        private void AddAnimation(ZombieAnimations.Animation anim, string name, WrapMode wrapMode, bool additive, int layer, float speedMultiplier)
        {
            if (!m_animation || anim == null)
                return;

            AnimationClip clip = anim._Animation;
            if (!clip)
                return;

            m_animation.AddClip(clip, name);

            AnimationState state = m_animation[name];
            if (!state)
                return;

            state.wrapMode = wrapMode;
            state.blendMode = additive ? AnimationBlendMode.Additive : AnimationBlendMode.Blend;
            state.layer = layer;
            // Clip speed is scaled by the caller's multiplier, e.g. _Speed 1.2 with
            // walkSpeedMultiplier 0.5 gives 0.6; the five-argument overload passes 1.
            state.speed = anim._Speed * speedMultiplier;
        }
    }
}

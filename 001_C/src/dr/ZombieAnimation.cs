/*
 * Drives a legacy Unity Animation component for one zombie. Initialize registers one randomly
 * chosen clip per action from a ZombieAnimations set under fixed table names, each with its own
 * wrap mode, layer and blend mode. Every public method does nothing until Initialize has
 * succeeded. idleSampled records that the idle pose was sampled and playback stopped; when it is
 * set, walk, hurt and death play idle again before their own clip.
 */
using System;
using UnityEngine;

namespace dr
{
    public class ZombieAnimation
    {
        Animation animation;

        bool idleSampled;

        bool initialized;

        /// <summary>
        /// Returns without setting initialized when anim is missing, which leaves the object inert.
        /// Layers: idle and walk 0, attack 1, additive hurt 2, both deaths 3.
        /// </summary>
        public void Initialize(Animation anim, ZombieAnimations anims, float walkSpeedMultiplier)
        {
            if (!anim || anim == null)
                return;

            animation = anim; // keep internal

            animation.wrapMode = WrapMode.Loop;
            this.AddAnimation(anims._Idle, StringTable.GetString72(), WrapMode.Loop, false, 0);
            this.AddAnimation(anims._Walk, StringTable.GetString73(), WrapMode.Loop, false, 0, walkSpeedMultiplier);
            this.AddAnimation(anims._Attack, StringTable.GetString74(), WrapMode.ClampForever, false, 1);
            this.AddAnimation(anims._Hurt, StringTable.GetString75(), WrapMode.Once, true, 2);
            this.AddAnimation(anims._Death, StringTable.GetString76(), WrapMode.Once, false, 3);
            this.AddAnimation(anims._HeadShotDeath, StringTable.GetString77(), WrapMode.Once, false, 3);

            initialized = true;
        }

        public void ResetIdle()
        {
            if (!initialized) return;

            this.SampleIdlePose(); // держим замороженного
        }

        /// <summary>
        /// Puts idle at its first frame with full weight, samples it onto the model and stops. If
        /// the idle state is missing, playback is stopped and idleSampled stays as it was.
        /// </summary>
        public void SampleIdlePose()
        {
            if (!initialized) return;

            animation.Stop();

            AnimationState state = animation[StringTable.GetString72()];

            if (!state)
                return;

            state.normalizedTime = 0.0f;
            state.enabled = true;
            state.weight = 1.0f;

            animation.Sample();
            animation.Stop();

            idleSampled = true;
        }

        /// <summary>
        /// normalizedTime 1 samples the last frame of death. idleSampled is cleared only once the
        /// state exists.
        /// </summary>
        public void SampleDeathPose()
        {
            if (!initialized) return;

            animation.Stop();

            AnimationState state = animation[StringTable.GetString76()];

            if (!state)
                return;

            idleSampled = false;

            state.normalizedTime = 1.0f;
            state.enabled = true;
            state.weight = 1.0f;

            animation.Sample();
            animation.Stop();
        }

        public void PlayWalk()
        {
            if (!initialized) return;

            if (idleSampled)
            {
                animation.Play(StringTable.GetString72());
                idleSampled = false;
            }

            // A 0.8 s crossfade into walk that stops all other clips.
            animation.CrossFade(StringTable.GetString73(), 0.8f, PlayMode.StopAll);

            AnimationState state = animation[StringTable.GetString73()];
            if (state)
                state.normalizedTime = Rand.Value; // randome start
        }

        public void PlayAttack()
        {
            if (!initialized) return;

            idleSampled = false;

            // Attack is rewound to 0 before the crossfade, because its ClampForever wrap would
            // otherwise keep it held at the end from an earlier play.
            AnimationState state = animation[StringTable.GetString74()];
            if (state)
                state.normalizedTime = 0.0f;

            animation.CrossFade(StringTable.GetString74(), 0.1f, PlayMode.StopAll);
        }

        public void PlayHurt()
        {
            if (!initialized) return;

            if (idleSampled)
            {
                animation.Play(StringTable.GetString72());
                idleSampled = false;
            }

            // Hurt is additive on its own layer 2, so the clips on the other layers keep running
            // beneath it.
            animation.Play(StringTable.GetString75());
        }

        public void PlayDeath()
        {
            if (!initialized) return;

            if (idleSampled)
            {
                animation.Play(StringTable.GetString72());
                idleSampled = false;
            }

            animation.CrossFade(StringTable.GetString76(), 0.1f, PlayMode.StopAll);
        }

        public void PlayHeadShotDeath()
        {
            if (!initialized) return;

            idleSampled = false;

            animation.CrossFade(StringTable.GetString77(), 0.1f, PlayMode.StopAll);
        }

        public void StopAnimation()
        {
            if (!initialized) return;

            animation.Stop();
        }

        void AddAnimation(ZombieAnimations.Animation[] anims, string name, WrapMode wrapMode, bool additive, int layer)
        {
            this.AddAnimation(anims, name, wrapMode, additive, layer, 1.0f);
        }

        /// <summary>
        /// Picks one variant through Rand.Random(anims.Length) and sets speed to the variant's
        /// _Speed times speedMultiplier; for example, 1.2 × 0.5 gives 0.6. Returns early when there
        /// is no component, no variants or no clip.
        /// </summary>
        void AddAnimation(ZombieAnimations.Animation[] anims, string name, WrapMode wrapMode, bool additive, int layer, float speedMultiplier)
        {
            if (!animation || anims == null || anims.Length == 0)
                return;

            ZombieAnimations.Animation animObj = anims[Rand.Random(anims.Length)];

            AnimationClip anim = animObj._Animation;
            if (!anim)
                return;

            animation.AddClip(anim, name);

            AnimationState state = animation[name];
            if (state == null)
                return;

            state.wrapMode = wrapMode;
            state.blendMode = additive ? AnimationBlendMode.Additive : AnimationBlendMode.Blend;
            state.layer = layer;
            state.speed = animObj._Speed * speedMultiplier;
        }
    }
}

/*
 * Forwards animation events raised on the animated child object to its parent's scripts through
 * SendMessage, under the same method names.
 */
using UnityEngine;

namespace dr
{
    public class ZombieAnimation_EventReceiver : MonoBehaviour
    {
        void AnimationEvent_Hit()
        {
            transform.parent.SendMessage("AnimationEvent_Hit");
        }

        void AnimationEvent_AttackFinished()
        {
            transform.parent.SendMessage("AnimationEvent_AttackFinished");
        }

        void AnimationEvent_ShowBlood()
        {
            transform.parent.SendMessage("AnimationEvent_ShowBlood");
        }
    }
}

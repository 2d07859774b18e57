/*
 * Forwards animation events raised on this object to its parent transform through SendMessage,
 * using method names taken from the string table.
 */
using UnityEngine;

namespace dr
{
    public class ZombieAnimation_EventReceiver : MonoBehaviour
    {
        void AnimationEvent_Hit()
        {
            transform.parent.SendMessage(StringTable.GetString97());
        }

        void AnimationEvent_AttackFinished()
        {
            transform.parent.SendMessage(StringTable.GetString98());
        }

        void AnimationEvent_ShowBlood()
        {
            transform.parent.SendMessage(StringTable.GetString99());
        }
    }
}

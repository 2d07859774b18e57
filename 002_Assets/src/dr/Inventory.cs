/*
 * Base component holding counts for ammo in clip, clip size, total ammo, grenades, first-aid kits,
 * batteries and food. Subclasses fill them by overriding Reset(int, int, int, int, int), which
 * does nothing here.
 */
using UnityEngine;

namespace dr
{
    public class Inventory : MonoBehaviour
    {
        protected int m_ammoInClip;
        protected int m_clipSize;
        protected int m_totalAmmo;
        protected int m_grenades;
        protected int m_firstAidKit;
        protected int m_batteries;
        protected int m_food;

        /// <summary>
        /// Zeroes every counter; Unity also invokes a parameterless Reset as an editor message when
        /// the component is added or reset.
        /// </summary>
        protected void Reset()
        {
            m_ammoInClip = 0;
            m_clipSize = 0;
            m_totalAmmo = 0;
            m_grenades = 0;
            m_firstAidKit = 0;
            m_batteries = 0;
            m_food = 0;
        }

        // Properties
        public int ammoInClip { get { return m_ammoInClip; } }
        public int clipSize { get { return m_clipSize; } }
        public int totalAmmo { get { return m_totalAmmo; } }
        public int grenades { get { return m_grenades; } }
        public int firstAidKit { get { return m_firstAidKit; } }
        public int batteries
        {
            // Negative values clamp to zero, so setting -3 stores 0; batteries is the only counter
            // with a public setter.
            set { m_batteries = Mathf.Max(value, 0); }
            get { return m_batteries; }
        }
        public int food { get { return m_food; } }

        virtual public void Reset(int ammo, int clipSize, int grenades, int firstAidKit, int batteries) { }
    }
}

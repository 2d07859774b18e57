/*
 * UID is a 128-bit identifier kept as four ints. It can be built from 16 little-endian bytes, from
 * four ints, or from a dotted string of four 8-digit hex groups, and GetAsString prints that form
 * back. Wrong-length input leaves it all zeros, which counts as empty and converts to false.
 * PrefabUID is a component that keeps the ints serialized and lazily builds a UID from them,
 * falling back to an empty UID when none was stored.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using dr;

namespace dr
{
    public class UID
    {
        /// <summary>
        /// Always four entries; GetIDS hands out a copy, so callers cannot change a UID after
        /// construction.
        /// </summary>
        private int[] ids = new int[4];

        /// <summary>
        /// Shared all-zero instance, compared by value through == like any other UID.
        /// </summary>
        public static readonly UID EMPTY = new UID();

        public UID()
        {
            SetEmpty();
        }

        public UID(byte[] bytes)
        {
            if (bytes == null || bytes.Length != 16)
            {
                SetEmpty();
                return;
            }

            for (int i = 0; i < 4; ++i)
            {
                // Each int is read little-endian from four bytes: 0x01,0x00,0x00,0x00 gives 1, and
                // a top byte of 0xFF makes the int negative.
                ids[i] = (((int)(bytes[i * 4 + 0])) | ((int)(bytes[i * 4 + 1]) << 8) |
                    ((int)(bytes[i * 4 + 2]) << 16) | ((int)(bytes[i * 4 + 3]) << 24));
            }
        }

        public UID(int[] id)
        {
            if (id == null || id.Length != 4)
            {
                SetEmpty();
                return;
            }

            for (int i = 0; i < 4; ++i)
            {
                ids[i] = id[i];
            }
        }

        public UID(int id0, int id1, int id2, int id3)
        {
            ids[0] = id0;
            ids[1] = id1;
            ids[2] = id2;
            ids[3] = id3;
        }

        /// <summary>
        /// Expects four dot-separated groups of exactly eight hex digits; any other group count or
        /// length yields the empty UID, while a null string or non-hex digits throw, and "ffffffff"
        /// parses to -1.
        /// </summary>
        public UID(string suid)
        {
            string[] parts = suid.Split('.');
            if (parts.Length != 4)
            {
                SetEmpty();
                return;
            }

            for(int i = 0; i < 4; ++i)
            {
                string part = parts[i];
                if(part.Length != 8)
                {
                    SetEmpty();
                    return;
                }

                ids[i] = Int32.Parse(part, System.Globalization.NumberStyles.HexNumber);
            }
        }

        public int[] GetIDS()
        {
            int[] ids = new int[4];
            for(int i = 0; i < 4; ++i)
            {
                ids[i] = this.ids[i];
            }

            return ids;
        }

        /// <summary>
        /// Each int becomes eight lowercase hex digits joined by dots, the form the string
        /// constructor parses, so (1,0,0,-1) gives 00000001.00000000.00000000.ffffffff.
        /// </summary>
        public string GetAsString()
        {
            string suid = ids[0].ToString("x8");
            for(int i = 1; i < 4; ++i)
            {
                suid += "." + ids[i].ToString("x8");
            }

            return suid;
        }

        private void SetEmpty()
        {
            for(int i = 0; i < 4; ++i)
            {
                ids[i] = 0;
            }
        }

        public bool empty
        {
            get
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (ids[i] != 0)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Value equality through operator ==; null and objects that are not UIDs compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }

            UID u = obj as UID;
            if((object)u == null)
            {
                return false;
            }

            return this == u;
        }

        /// <summary>
        /// Sums the four ints and lets overflow wrap in the default unchecked context; equal UIDs
        /// give equal sums, so it agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int total = 0;
            for(int i = 0; i < 4; ++i)
            {
                total += ids[i];
            }

            return total;
        }

        /// <summary>
        /// Lexicographic order on signed ints starting at ids[0]: the first differing entry
        /// decides, so (0,-1,0,0) &lt; (0,0,0,0). Equal UIDs give false for both &lt; and &gt;, and
        /// a null operand throws.
        /// </summary>
        public static bool operator < (UID u1, UID u2)
        {
            for(int i = 0; i < 4; ++i)
            {
                if (u1.ids[i] == u2.ids[i])
                    continue;

                return u1.ids[i] < u2.ids[i];
            }

            return false;
        }

        public static bool operator > (UID u1, UID u2)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (u1.ids[i] == u2.ids[i])
                    continue;

                return u1.ids[i] > u2.ids[i];
            }

            return false;
        }

        /// <summary>
        /// Two null references are equal and one null is not; otherwise all four ints must match.
        /// </summary>
        public static bool operator == (UID u1, UID u2)
        {
            if((object)u1 == null || (object)u2 == null)
            {
                return (object)u1 == null && (object)u2 == null;
            }

            for(int i = 0; i < 4; ++i)
            {
                if (u1.ids[i] != u2.ids[i])
                    return false;
            }

            return true;
        }

        public static bool operator != (UID u1, UID u2)
        {
            if((object)u1 == null || (object)u2 == null)
            {
                return (object)u1 != null || (object)u2 != null;
            }

            for (int i = 0; i < 4; ++i)
            {
                if (u1.ids[i] != u2.ids[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// False for null or all zeros, which lets callers test a UID directly with if (uid) or if
        /// (!uid).
        /// </summary>
        public static implicit operator bool(UID u)
        {
            return u != null && !u.empty;
        }
    }

    public class PrefabUID : MonoBehaviour
    {
        /// <summary>
        /// Serialized but hidden in the inspector, written by Editor_SetUID; it is null when no UID
        /// was assigned.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private int[] m_ids;
        /// <summary>
        /// Not serialized; Awake or CheckUID builds it from m_ids, and Editor_SetUID clears it.
        /// </summary>
        private UID m_uid;

        /// <summary>
        /// The early return keeps a UID already built through prefabUID; with no stored ids it logs
        /// an error and then caches an empty UID.
        /// </summary>
        void Awake()
        {
            if (m_uid != null)
                return;

            if (m_ids != null)
            {
                m_uid = new UID(m_ids);
            }
            else
            {
                Log.Error("UID has not been set. object " + name);
                CheckUID();
            }
        }

        // public functions
        public UID prefabUID { get { CheckUID(); return m_uid; } }

        /// <summary>
        /// Builds m_uid at most once; a stored array whose length is not four still yields the
        /// empty UID through the UID(int[]) constructor.
        /// </summary>
        private void CheckUID()
        {
            if (m_uid != null)
                return;

            if (m_ids != null)
            {
                m_uid = new UID(m_ids);
            }
            else
            {
                m_uid = new UID();
            }
        }

        // editor only functions
        public void Editor_SetUID(UID uid)
        {
            if(uid != null)
            {
                // Stores a copy of the ids and then clears the cache so CheckUID rebuilds from the
                // new array; passing null leaves an empty UID.
                m_ids = uid.GetIDS();
            }
            else
            {
                m_ids = null;
            }

            m_uid = null;
            CheckUID();
        }
    }
}

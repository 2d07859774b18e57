/*
 * Loads textures with Resources.Load under the "textures/" prefix and keeps a static per-path
 * cache of their size. GetTexture calls Resources.Load on every call, but it records the
 * parameters only the first time a path is seen. GetTextureParams returns the cached entry, or
 * triggers a load to create one. A path that resolves to no texture is still cached, as an entry
 * with exist false and size 0, so later lookups do not retry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr.render
{
    public class ResourceTextureManager
    {
        public class TextureParams
        {
            private bool m_exist = false;
            private int m_width;
            private int m_height;
    
            /// <summary>
            /// A null or destroyed texture leaves exist false and both sizes at 0.
            /// </summary>
            internal TextureParams(Texture t)
            {
                if (!t) return;
                m_width = t.width;
                m_height = t.height;
                m_exist = true;
            }
    
            public bool exist { get { return m_exist; } }
            public int  width { get { return m_width; } }
            public int height { get { return m_height; } }
        }
    
        private static Dictionary<string, TextureParams> m_textureParams = new Dictionary<string, TextureParams>(32);
    
        public static Texture GetTexture(string path)
        {
            Texture t = Resources.Load("textures/"+path, typeof(Texture)) as Texture; 
            // Only the first result for a path is recorded, so later loads of the same path do not
            // change its cached size.
            if(!m_textureParams.ContainsKey(path))
                m_textureParams.Add(path, new TextureParams(t));
            
            return t; 
        }
    
        public static TextureParams GetTextureParams(string path)
        {
            TextureParams p = null;
            m_textureParams.TryGetValue(path, out p);
            if(p!=null) return p;
    
            // Called only to fill the cache, which GetTexture always does for a new path, so the
            // second lookup finds an entry.
            GetTexture(path);
            m_textureParams.TryGetValue(path, out p);
            return p;
        }
    
        /// <summary>
        /// Does nothing for a null or destroyed texture. The size cache entry for its path is kept.
        /// </summary>
        public static void Unload(Texture t)
        {
            if(!t) return;
            Resources.UnloadAsset(t);
        }
    }
}

/*
 * Component that names a texture by path under the textures resources folder and reads it through
 * ResourceTextureManager. The texture and Load each request it from the manager. Width and height
 * come from the parameters the manager cached for that path. The component fetches those
 * parameters once on the first size query and keeps them afterwards.
 */
using UnityEngine;

namespace dr.render
{
    public class ResourceTexture : MonoBehaviour
    {
        public string _Path;
    
        private ResourceTextureManager.TextureParams m_params;
    
        public Texture texture { get { return ResourceTextureManager.GetTexture(_Path); } }
        public int      width
        { get { 
                if(m_params!=null)  return m_params.width;
                // The first width or height query loads the texture if its parameters are not
                // cached yet. For a missing texture, the size is 0.
                m_params = ResourceTextureManager.GetTextureParams(_Path);
                return m_params.width;
            }
        }
    
        public int      height
        { get {
                if(m_params!=null)  return m_params.height;
                m_params = ResourceTextureManager.GetTextureParams(_Path);
                return m_params.height;
            }
        }
    
        public Texture  Load() { return ResourceTextureManager.GetTexture(_Path); }
    }
}

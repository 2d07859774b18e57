/*
 * Empty global-namespace subclass of dr.render.ResourceTexture under the same name.
 */
using UnityEngine;
using dr.render;

public class ResourceTexture : dr.render.ResourceTexture
{

}

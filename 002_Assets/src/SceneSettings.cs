/*
 * Empty subclass of dr.SceneSettings, declared under the same name globally.
 */
using UnityEngine;
using dr;

public class SceneSettings : dr.SceneSettings
{

}

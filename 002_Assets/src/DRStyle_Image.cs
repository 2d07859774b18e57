/*
 * Adds no members to dr.ui.Style_Image; Screen_Reward uses it for its cards.
 */
using UnityEngine;
using dr.ui;

public class DRStyle_Image : dr.ui.Style_Image
{
}

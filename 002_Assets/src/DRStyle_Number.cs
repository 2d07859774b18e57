/*
 * Derives from dr.ui.Style_Number and adds no members of its own.
 */
using UnityEngine;
using dr.ui;

public class DRStyle_Number : dr.ui.Style_Number
{
}

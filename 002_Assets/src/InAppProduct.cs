/*
 * Extends dr.InAppProduct with one public serialized string field, _FacebookProductURL, and no
 * logic.
 */
using UnityEngine;
using dr;

public class InAppProduct : dr.InAppProduct
{
    public string _FacebookProductURL;
}

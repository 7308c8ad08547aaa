/*
 * Marker PropertyAttribute with no members, used to tag serialized fields.
 */
#define ENGINE_UNITY
using Engine;
using UnityEngine;

public class ReadOnlyInEditor : PropertyAttribute {
}

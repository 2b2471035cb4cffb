/*
 * Holds two inspector-assigned GUI styles and has no behaviour of its own.
 */
using UnityEngine;

public class FrontendDebug : MonoBehaviour
{
	#region File-Scope: Serialized Fields
    [SerializeField] private GUIStyle buttonStyle;
    [SerializeField] private GUIStyle achStyle;
	#endregion
}

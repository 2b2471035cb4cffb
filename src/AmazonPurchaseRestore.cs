/*
 * Component with a static Restore method whose body does no work.
 */
using UnityEngine;

[AddComponentMenu("Misc/AmazonPurchaseRestore")]
public class AmazonPurchaseRestore : MonoBehaviour
{
	public static void Restore()
	{
		
	}
}

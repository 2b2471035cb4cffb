// Stand-in for the social plugin's manager object (FacebookManager), the script the plugin's
// native side sends its results to. With no native side here, it receives nothing.
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
}

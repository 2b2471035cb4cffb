/*
 * Base component holding the InputHandler that input sources send named inputs to.
 */
using UnityEngine;

public class InputSystem : MonoBehaviour {

    public InputHandler InpHandler { get; set; }
}

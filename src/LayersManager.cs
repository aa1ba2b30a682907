/*
 * Looks up named layers and stores their indices and single-bit masks in statics; Init must run
 * before any mask or layer field is read.
 */
using UnityEngine;

public class LayersManager {

	public static int groundLayer;
	public static int edgeLayer;
	public static int clickableLayer;
	public static int guiLayer;
	public static int waterLayer;

    /// <summary>
    /// Rebuilt on each read by OR-ing the ground, edge and water masks.
    /// </summary>
    public static LayerMask moveClickMask { get { return groundMask | edgeMask | waterMask; } }

	public static LayerMask groundMask;
    public static LayerMask edgeMask;
	public static LayerMask clickableMask;
	public static LayerMask guiMask;
	public static LayerMask waterMask;
	
	public static void Init() {
		groundLayer = LayerMask.NameToLayer("ground");
		edgeLayer = LayerMask.NameToLayer("edge");
		clickableLayer = LayerMask.NameToLayer("Clickable");
		guiLayer = LayerMask.NameToLayer("UI");
		waterLayer = LayerMask.NameToLayer("Water");
		
		groundMask = 1 << groundLayer;
		clickableMask = 1 << clickableLayer;
		edgeMask = 1 << edgeLayer;
		guiMask = 1 << guiLayer;
		waterMask = 1 << waterLayer;
	}

	public static bool IsInLayerMask(GameObject obj, LayerMask mask) {
		// Tests the object's layer bit: layer 8 is bit 256, so the result is true when the mask
		// includes that bit.
		return ( ( mask.value & (1 << obj.layer ) ) > 0  ) ;
	}



}

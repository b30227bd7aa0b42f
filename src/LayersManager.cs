/*
 * Looks up the Clickable, Clicker and Area layer indices by name once, on first use of the class,
 * and exposes each as an index and as a single-bit mask.
 */
using UnityEngine;

public static class LayersManager {

    static LayersManager() {
        clickableLayer = LayerMask.NameToLayer("Clickable");
		clickerLayer = LayerMask.NameToLayer("Clicker");
		areaLayer = LayerMask.NameToLayer("Area");
    }
	
	public static int clickableLayer {get; private set;}
	public static int areaLayer {get; private set;}
	public static int clickerLayer {get; private set;}
    /// <summary>
    /// Each mask sets only the bit at its layer index, e.g. index 8 gives 1 &lt;&lt; 8 = 256.
    /// </summary>
    public static LayerMask clickable {get { return 1 << clickableLayer; }}
    public static LayerMask clicker { get { return 1 << clickerLayer; } }
    public static LayerMask area { get { return 1 << areaLayer; } }
	
	public static bool IsInLayerMask(GameObject obj, LayerMask mask) {
		if(obj == null) {
			return false;
		}
		// The object is inside the mask when the mask has its layer's bit set.
		return (mask.value & (1 << obj.layer)) != 0;
	}

}

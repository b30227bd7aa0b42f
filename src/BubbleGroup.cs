/*
 * Keeps a set of Bubble components, returns those of a chosen subtype, and after each frame's
 * updates rescales itself from the camera zoom, component-wise times a vector from the parent's
 * world scale.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BubbleGroup : MonoBehaviour {
    public Bubble[] bubbles;
    
    private Transform trans;
    
    
    public void Hide(float _time = 0) {
        Bubbles.Hide(this, _time);
    }
    
    private void Awake() {
        trans = transform;
    }
    
    public List<T> GetBubbles<T>() where T : Bubble {
        List<T> list = new List<T>();
        
        // Walks backwards, so the list is in reverse array order; entries not of type T are
        // skipped.
        for (int i = bubbles.Length-1; i >= 0; i--) {
            T bubble = bubbles[i] as T;
            
            if (bubble != null) {
                list.Add(bubble);
            }
        }
        return list;
    }
    

    void LateUpdate() {
        UpdateScale(GameCamera.instance.zoom);
    }
    
    void UpdateScale(float _zoom) {
        // Negative zoom clamps to 0: zoom 0 gives 0.8, zoom 1 gives 2.2.
        _zoom = 0.8f + 1.4f * Mathf.Max(0, _zoom);
        
        trans.localScale = Vector3.Scale(new Vector3(_zoom, _zoom, _zoom), trans.parent.lossyScale.Sign());
    }
}

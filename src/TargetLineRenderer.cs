/*
 * Draws a two-point world-space line from this object to Target each frame, edit mode included.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class TargetLineRenderer : MonoBehaviour {

    public Transform Target;

    LineRenderer rnd;

	void Awake () {
        rnd = GetComponent<LineRenderer>();
        rnd.useWorldSpace = true;
        rnd.positionCount = 2;
	}
    /// <summary>
    /// Runs setup when validation fires before the renderer reference is set, so Update finds the
    /// LineRenderer configured.
    /// </summary>
    void OnValidate()
    {
        if (rnd == null)
            Awake();
    }
	void Update () {
        if (Target == null || rnd == null)
            return;
        rnd.SetPosition(0, transform.position);
        rnd.SetPosition(1, Target.position);
    }
}

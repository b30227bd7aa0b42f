/*
 * Controls how a walking animal looks: it flips the sprite's x scale to face its direction of
 * travel and switches its Animator between move and idle states. Awake caches the main camera's
 * right and forward axes, registers state-name hashes in a table shared by all instances, and
 * snapshots the local pose of every descendant. Each TriggerState call restores that snapshot
 * before cross-fading, so leftovers from the previous state are cleared. FarmBarnAnimator calls
 * OnMove when a walk leg starts and OnStop when it ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class FarmBarnAppearance : MonoBehaviour {

    [SerializeField] private Animator animator;
    [SerializeField] private List<string> customAnimationStates = new List<string>();
    [SerializeField] private List<string> idleAnimationStates = new List<string>();

    private Transform myTransform;

    private Vector3 rightVector3;
    private Vector3 forwardVector3;

    private bool reverted;

    /// <summary>
    /// Uses the absolute value so only the sign of x scale changes and its size is kept. Setting
    /// the same value again does nothing.
    /// </summary>
    private bool Reverted {
        set {
            if (reverted == value) return;

            var newScale = myTransform.localScale;
            newScale.x = Mathf.Abs(newScale.x) * (value ? -1f : 1f);

            myTransform.localScale = newScale;

            reverted = value;
        }
    }

    /// <summary>
    /// Projects the movement direction onto the camera's axes and faces by the sign of the larger
    /// one. For example, right −0.6 and forward 0.3 gives reverted. When both projections are near
    /// zero, such as a zero-length move, facing is left unchanged.
    /// </summary>
    protected void CheckAnimDirection(Vector3 targetPosition, Vector3 startPosition) {

        Vector3 normalizedDirection;
        var dirTo = targetPosition - startPosition;
        normalizedDirection = dirTo.normalized;

        var ofProjection = Vector3.Dot(rightVector3, normalizedDirection);
        var forwardOfProjection = Vector3.Dot(forwardVector3, normalizedDirection);

        if (Mathf.Abs(forwardOfProjection) > 0.01f) {
            if (Mathf.Abs(forwardOfProjection) > Mathf.Abs(ofProjection))
                Reverted = forwardOfProjection < 0f;
            else
                Reverted = ofProjection < 0f;
        } else if (Mathf.Abs(ofProjection) > 0.001f) {
            Reverted = ofProjection < 0f;
        }


    }

    /// <summary>
    /// All later setup needs an Animator, so without one the transform, the camera axes and the
    /// pose snapshot are never set. Camera.main must exist at this point.
    /// </summary>
    protected void Awake()
    {
        if (animator == null)
        {
            animator = this.GetComponent<Animator>();
        }
        if (animator == null)
        {
            return;
        }

        for (int i = 0; i < customAnimationStates.Count; i++) {
            SetHash(customAnimationStates[i]);
        }

        myTransform = this.transform;

        this.rightVector3 = Camera.main.transform.right;
        this.forwardVector3 = Camera.main.transform.forward.normalized;

        this.reverted = myTransform.localScale.x < 0f;

        this.SavePose();
    }

    /// <summary>
    /// Static, so names added through SetHash are visible to every instance.
    /// </summary>
    protected readonly static Dictionary<string, int> customStateToHash = new Dictionary<string, int>() {
        { "Idle", Hash.idIdle },
        { "Idle1", Hash.idIdle1 },
        { "Idle2", Hash.idIdle2 },
        { "Idle3", Hash.idIdle3 },
        { "Move", Hash.idMove },
    };

    protected void SetHash(string stateName)
    {
        if (!customStateToHash.ContainsKey(stateName))
        {
            customStateToHash[stateName] = Animator.StringToHash(stateName);
        }
    }

    public void TriggerState(int activeStateID)
    {
        this.LoadPose();
        // A zero fade duration makes the switch immediate.
        this.animator.CrossFade(activeStateID, 0);
    }

    private Vector3[] positions;
    private Quaternion[] rotations;
    private bool[] activeFlags;
    private readonly List<Transform> transforms = new List<Transform>();

    public void OnMove(Vector3 targetPosition, Vector3 startPosition, float speed = 1f){
        this.CheckAnimDirection(targetPosition, startPosition);
        this.TriggerState(Hash.idMove);
    }

    public void OnStop(){
        if (this.idleAnimationStates.Count > 0) {
          // Each idle name must be a built-in key or be listed in customAnimationStates, because
          // the dictionary indexer throws for a missing key.
          this.TriggerState(customStateToHash[this.idleAnimationStates[Random.Range(0, this.idleAnimationStates.Count)]]);
        }
    }

    private void SavePose(){
        // Includes inactive children and removes the root itself, so only descendants get their
        // pose restored.
        this.GetComponentsInChildren(true, transforms);
        transforms.Remove(this.transform);

        this.positions = new Vector3[transforms.Count];
        this.rotations = new Quaternion[transforms.Count];
        this.activeFlags = new bool[transforms.Count];

        for (var i = 0; i < transforms.Count; i++) {
            this.positions[i] = transforms[i].localPosition;
            this.rotations[i] = transforms[i].localRotation;
            this.activeFlags[i] = transforms[i].gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Relies on the arrays filled by SavePose having the same count and order as the transforms
    /// list.
    /// </summary>
    private void LoadPose(){
        if (transforms == null) return;

        for (var i = 0; i < transforms.Count; i++) {
            transforms[i].localPosition = this.positions[i];
            transforms[i].localRotation = this.rotations[i];

            transforms[i].gameObject.SetActive(this.activeFlags[i]);
        }
    }
}

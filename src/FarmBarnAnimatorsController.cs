/*
 * Drives the child FarmBarnAnimator objects of a farm entity from that entity's job queue. When
 * the entity view is created, it links each animator to this controller and subscribes to the
 * queue's events. It also places animals in the yard and restores the grow or ready state from a
 * running job or an uncollected drop. Production begin and drop claim start staggered animations:
 * animals play in array order, while other setups follow the held mouse, then spread in distance
 * rings from the last animator. Production updates pick a stage from elapsed time, and finish
 * shows ready everywhere.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class FarmBarnAnimatorsController : MonoBehaviour
{
    [System.NonSerialized] [HideInInspector] public EntityView            View;
    [System.NonSerialized] [HideInInspector] public ComponentJobQueueData JobData;
    [SerializeField] public  FarmBarnAnimator[]                animators;
    public                   bool                              IsAnimal;
    public                   string                            AnimatorName;
    /// <summary>
    /// Map size on x and z, read in Awake and used as the random range when PathData has no path.
    /// </summary>
    private                  Vector2                           YardSize;
    public                   UnitPathMono                      PathData;
    /// <summary>
    /// Static, so it is shared by every controller instance; only the array-order coroutine sets
    /// it.
    /// </summary>
    public static            bool                              inProcess;
    public                   float                             speed = 1f;

  public EntityFarm Farm => View != null ? View.Entity as EntityFarm : null;

  private void Awake()
    {
        View = GetComponentInParent<EntityView>() ?? GetComponent<EntityView>();
        if (View == null || View.Entity == null)
          return;

        // Setup waits for the visibility event because Event only runs when create is true.
        View.Entity.OnThisEntityVisibility += EntityOnOnThisEntityVisibility;

        var mapObj = View.Entity.GetData<ComponentMapObjectData>();
        YardSize = new Vector2(mapObj.MapSize.x, mapObj.MapSize.z);
    }

    private void EntityOnOnThisEntityVisibility(EntityView entityView, bool create)
    {
        if (create)
            Event();
    }

    private void Event()
    {
        foreach (FarmBarnAnimator animator in animators)
        {
            animator.Owner = this;
        }

        JobData = View.Entity.GetData<ComponentJobQueueData>();
        // Without a job queue nothing is subscribed and the animators stay idle.
        if (JobData == null)
        {
            Debug.LogError("Entity does not have ComponentJobQueueData");
            return;
        }

        JobData.OnDropClaimed   += OnDropUpdate;
        // Only non-animal setups show growth stages from production progress.
        if (!IsAnimal)
            JobData.OnProduceUpdate += OnProduceUpdate;
        JobData.OnProduceFinish += OnProduceFinish;
        JobData.OnProduceBegin  += OnProduceBegin;

        if (IsAnimal)
        {
          foreach (FarmBarnAnimator anim in animators)
            anim.transform.localPosition = this.GetYardPosition(anim);
        }

        // Restores state for a view created mid-cycle. In the drop branch the current job is null,
        // but OnProduceFinish ignores its arguments.
        if (JobData.GetCurrentJob() != null)
        {
            InProcessAll(FarmBarmAnimState.grow);
            if (!IsAnimal)
                OnProduceUpdate(JobData, JobData.GetCurrentJob());
        }
        else if (JobData.GotDrop())
        {
            InProcessAll(FarmBarmAnimState.ready);
            OnProduceFinish(JobData, JobData.GetCurrentJob());
        }
    }

  /// <summary>
  /// Stops running sequences and sets the flag only on animators not already in nextState.
  /// </summary>
  private void InProcessAll(FarmBarmAnimState nextState, bool _inProcess = true)
  {
    this.StopAllCoroutines();
    foreach (FarmBarnAnimator anim in animators)
    {
      if (anim.currentState != nextState)
        anim.inProcess = _inProcess;
    }
  }

  private void ClearAll()
  {
    this.StopAllCoroutines();
    foreach (FarmBarnAnimator anim in animators)
    {
      anim.StopAnimation();
    }
  }

  /// <summary>
  /// For distances above 1, this tests a ring one unit wide, such as distance 3 matching 2.5 but
  /// not 1.8. At 1 or below it tests a disc, so 0.5 matches anything within 0.5.
  /// </summary>
  private bool CheckPos(Vector3 a, Vector3 b, float distance = 1.5f)
  {
    var dif = distance - 1;
    if (dif > 0)
    {
      var dist = Vector3.Distance(a, b);
      return dist <= distance && dist > dif;
    }
    else
    {
      return Vector3.Distance(a, b) <= distance;
    }
  }
  
  public void StartGrowAnim(FarmBarmAnimState state, FarmBarnAnimator currentAnim)
  {
    this.StartCoroutine(StartAnimation(state, currentAnim));
  }

  /// <summary>
  /// Starts the given animator, then each neighbor ring outward, with 0.5 s between animators.
  /// </summary>
  private IEnumerator StartAnimation(FarmBarmAnimState state, FarmBarnAnimator currentAnim)
  {
    currentAnim.TryStartAnimation(state, 1);
    var neighbors = Neighbors(currentAnim);
    foreach (var nieghbor in neighbors)
    {
      foreach (var fba in nieghbor)
      {
        fba.TryStartAnimation(state, 1);
        yield return new WaitForSeconds(0.5f);
      }
    }
  }

  /// <summary>
  /// Builds rings at distances 1, 2, 3 and so on until the distance passes the larger gap to the
  /// first or last animator plus 2.5. A gap of 3.2 gives five rings, and rings can be empty.
  /// </summary>
  public List<List<FarmBarnAnimator>> Neighbors(FarmBarnAnimator currentAnim)
  {
    List<List<FarmBarnAnimator>> nieghbors = new List<List<FarmBarnAnimator>>();

    var dist0 = Vector3.Distance(currentAnim.myPosition, this.animators[0].myPosition);
    var dist1 = Vector3.Distance(currentAnim.myPosition, this.animators[this.animators.Length-1].myPosition);

    var dist = 1f;
    var startDist = dist0 > dist1 ? dist0 : dist1;
    while (dist <= startDist + 2.5f)
    {
      List<FarmBarnAnimator> listFarmAnim = new List<FarmBarnAnimator>();
      foreach (var anim in this.animators)
      {
        if (anim == currentAnim)
          continue;

        if (CheckPos(currentAnim.myPosition, anim.myPosition, dist))
          listFarmAnim.Add(anim);
      }
      
      dist += 1;
      nieghbors.Add(listFarmAnim);
    }

    return nieghbors;
  }

  /// <summary>
  /// Waits 0.5 s only after an animator actually started; otherwise it moves on after one frame.
  /// </summary>
  private IEnumerator StartAnimation(FarmBarmAnimState state)
  {
    FarmBarnAnimator[] animators = this.animators;

    for (int i = 0; i < animators.Length; ++i)
    {
      FarmBarnAnimator anim = animators[i];
      inProcess = true;
      if (anim.TryStartAnimation(state, 1))
        yield return new WaitForSeconds(0.5f);
      else
        yield return null;
    }

    inProcess = false;
  }

  private void OnDropUpdate(ComponentJobQueueData arg1, EntityDrop arg2)
  {
    // Clears the flag on animators not already harvesting before starting the harvest sequence.
    InProcessAll(FarmBarmAnimState.harvest, false);
    if (IsAnimal)
    {
        this.StopAllCoroutines();
        StartCoroutine(StartAnimation(FarmBarmAnimState.harvest));
    }
    else
    {
        CheckStartAnim(FarmBarmAnimState.harvest);
    }
  }

  private void OnProduceFinish(ComponentJobQueueData arg1, EntityJob arg2)
  {
    this.StopAllCoroutines();
    foreach (FarmBarnAnimator anim in animators)
    {
      // Calls StartAnimation rather than TryStartAnimation on every animator.
      anim.StartAnimation(FarmBarmAnimState.ready, 1);
    }
  }
  private void OnProduceUpdate(ComponentJobQueueData jobData, EntityJob arg2)
  {
    // Remaining seconds are scaled against the first recipe's time into a stage from 1 to 3. With
    // a time of 60 and 39 seconds left, 3*39/60 = 1.95 truncates to 1, giving count 2.
    int count = 3 - (int)(3f * (jobData.GetCurrentJob().endingTime - Clocks.time - 1) / jobData.Settings.RecipeList[0].Time);
    foreach (FarmBarnAnimator anim in animators) {
      anim.TryStartAnimation(count);
    }
  }

  private void CheckStartAnim(FarmBarmAnimState state = FarmBarmAnimState.grow)
    {
        StopCoroutine(CheckAnimation(state));
        StartCoroutine(CheckAnimation(state));
  }

  /// <summary>
  /// While the left button is held, each frame marks animators within 0.5 of the pointer's nav
  /// position. Only grow passes true to MouseEnter. After release, or at once if the button is not
  /// held, the ring spread starts from the last animator.
  /// </summary>
  private IEnumerator CheckAnimation(FarmBarmAnimState state)
  {
    while (Input.GetMouseButton(0))
    {
      var touchPos = GameCamera.instance.ScreenPointToNavCoord((Vector2) Input.mousePosition, null);
      foreach (FarmBarnAnimator anim in animators)
      {
        if (CheckPos(anim.myPosition, touchPos, 0.5f))
          anim.MouseEnter(state == FarmBarmAnimState.grow);
      }
      yield return null;
    }
    var closestIndex = animators.Length - 1;
    StartGrowAnim(state, animators[closestIndex]);
    this.StopCoroutine(this.CheckAnimation(state));
  }

  private void OnProduceBegin(ComponentJobQueueData arg1, EntityJob arg2)
  {
    // Ignores the event when the queue reports no current job.
    if (JobData.GetCurrentJob() == null)
      return;
    
    InProcessAll(FarmBarmAnimState.grow, false);
    // Stops every animator so the new grow sequence starts from a clean state.
    ClearAll();
    if (IsAnimal)
    {
        this.StopAllCoroutines();
        StartCoroutine(StartAnimation(FarmBarmAnimState.grow));
    }
    else
    {
        CheckStartAnim(FarmBarmAnimState.grow);
    }
  }

  public void FindIcons()
  {
    // Refills the array from child objects and links each one to this controller.
    animators = GetComponentsInChildren<FarmBarnAnimator>();
    foreach (FarmBarnAnimator animator in animators)
    {
      animator.Owner = this;
    }
  }

  public Vector3 GetYardPosition(FarmBarnAnimator _except = null)
    {
        // Without a path, a random point within the yard size is returned.
        var path = PathData.Path;
        if (path == null)
          return Extensions.RandomXZ(YardSize, -0.4f, 0.4f);

        var maxI = 0;
        var pos = Vector3.zero;
        // Makes five tries. A random path point relative to the view is accepted once it is at
        // least sqrt(0.8), about 0.89, from every other animator; otherwise the last try is
        // returned.
        while (maxI++ < 5)
        {
          UnitPathPosition p = path.GetRandom();
          
          pos = p.GetRandomPoint(true, this.View.gameObject.transform);

          var flag = false;
          foreach (FarmBarnAnimator anim in this.animators)
          {
            if (_except == anim)
              continue;
            if ((anim.transform.localPosition - pos).sqrMagnitude < 0.8f)
            {
              flag = true;
              break;
            }
          }

          if (!flag) break;
        }

        return pos;
    }
}

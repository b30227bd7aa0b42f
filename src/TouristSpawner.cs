using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Brings tourists to town: once the player's town is loaded, at Level or above and with a place
/// for tourists (an ITouristTarget), tourists of the Tourist entry are added up to MaxTourists.
/// They come in at EnterPoint and leave by ExitPoint; each asks MaxTaskAsked tasks per visit,
/// waits TimeBetweenTasks seconds between tasks and TimeBeforeReturn seconds before the next
/// visit.
/// </summary>
public class TouristSpawner : MonoBehaviour {
    public static TouristSpawner Instance;

    public EntityData Tourist;
    public int MaxTourists = 2;
    public int Level = 1;

    public int TimeBeforeReturn = 3600;
    public int TimeBetweenTasks = 60;
    public int MaxTaskAsked = 3;

    public Vector3 EnterPoint;
    public Vector3 ExitPoint;

    private void Awake() {
        Instance = this;
        Player.OnAfterLoaded += OnAfterLoaded;
        Player.OnLevelUp += Spawn;
    }

    private void OnDestroy() {
        Player.OnAfterLoaded -= OnAfterLoaded;
        Player.OnLevelUp -= Spawn;
        if (Instance == this) {
            Instance = null;
        }
    }

    private void OnAfterLoaded(Player _player, bool _isFirst) {
        Spawn(_player);
    }

    private void Spawn(Player _player) {
        if (_player == null || !_player.IsCurrent() || Tourist == null || _player.level < Level) {
            return;
        }
        if (_player.Entities.GetEntities<ITouristTarget>().Count == 0) {
            return;
        }
        int count = _player.Entities.GetEntities<EntityTourist>().Count;
        for (; count < MaxTourists; count++) {
            EntityBase.Create(Tourist, EnterPoint, null, _player.Entities);
        }
    }
}

using Mimenia.SDK;
using UnityEngine;

/// <summary>
/// Where the game scene's databases are found: a component of the scene holding references to the
/// item, entity and quest databases and to the level table. It must wake before anything reads
/// them.
/// </summary>
public class DataManager : MonoBehaviour
{
    private static DataManager instance;

    [SerializeField]
    private ItemDatabase itemDatabase;
    [SerializeField]
    private EntityDatabase entityDatabase;
    [SerializeField]
    private QuestDatabase questDatabase;
    [SerializeField]
    private PlayerExperience experience;

    public static ItemDatabase items
    {
        get { return instance == null ? null : instance.itemDatabase; }
    }

    public static EntityDatabase entities
    {
        get { return instance == null ? null : instance.entityDatabase; }
    }

    public static QuestDatabase quests
    {
        get { return instance == null ? null : instance.questDatabase; }
    }

    public static PlayerExperience levelData
    {
        get { return instance == null ? null : instance.experience; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}

using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK;

/// <summary>
/// Empty component with no behaviour of its own; it may act only as a marker on a GameObject.
/// </summary>
public class StorageButton : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The resource counters of the main screen and the icons that fly into them when items arrive.
/// </summary>
public class HUD : MonoBehaviour
{
    public static HUD instance;

    [SerializeField] private ResourceIndicator[] indicators = new ResourceIndicator[0];
    [SerializeField] private Image particlePrefab;
    [SerializeField] private int maxParticles = 8;
    [SerializeField] private float flightTime = 0.8f;
    [SerializeField] private float particleDelay = 0.05f;

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        Mimenia.SDK.Player.OnAfterLoaded += OnPlayerLoaded;
        Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal += OnItemsUpdated;
    }

    private void OnDisable()
    {
        Mimenia.SDK.Player.OnAfterLoaded -= OnPlayerLoaded;
        Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal -= OnItemsUpdated;
    }

    /// <summary>
    /// The experience bar (and the level on it) starts from the loaded player's values.
    /// </summary>
    private void OnPlayerLoaded(Mimenia.SDK.Player _player, bool _firstLoad)
    {
        if (!_player.IsCurrent())
            return;
        foreach (Mimenia.SDK.GUI.UIItemCountSlider slider in GetComponentsInChildren<Mimenia.SDK.GUI.UIItemCountSlider>(true))
            slider.Init();
    }

    /// <summary>
    /// A change of the current player's experience moves the bar; it reads the count itself.
    /// </summary>
    private void OnItemsUpdated(Mimenia.SDK.Player _player, int _id, int _count, Mimenia.SDK.Plugins.StatisticTag _tag)
    {
        if (_player == null || !_player.IsCurrent() || _id != ItemDatabase.instance.expId)
            return;
        foreach (Mimenia.SDK.GUI.UIItemCountSlider slider in GetComponentsInChildren<Mimenia.SDK.GUI.UIItemCountSlider>(true))
            slider.Value = _count;
    }

    /// <summary>
    /// Sends up to maxParticles icons of item _id from _from (the middle of the HUD for a zero
    /// point) to its counter; when the last lands the counter shows _value and pulses.
    /// </summary>
    public void SetupResourceParticles(int _id, Vector3 _from, int _count, int _value)
    {
        ResourceIndicator target = Array.Find(indicators, _i => _i != null && _i.ItemId == _id);
        if (target == null)
            return;
        if (particlePrefab == null || _count <= 0 || !gameObject.activeInHierarchy)
        {
            target.Show(_value);
            target.FinalPulse();
            return;
        }
        Vector3 from = _from == Vector3.zero ? transform.position : _from;
        ItemData data = ItemDatabase.instance[_id];
        StartCoroutine(Flight(target, data != null ? data.icon : null, from, Mathf.Min(_count, maxParticles), _value));
    }

    private IEnumerator Flight(ResourceIndicator _target, Sprite _icon, Vector3 _from, int _count, int _value)
    {
        int landed = 0;
        for (int i = 0; i < _count; i++)
        {
            Image particle = Instantiate(particlePrefab, transform);
            particle.sprite = _icon;
            particle.gameObject.SetActive(true);
            StartCoroutine(Fly(particle, _from, _target.transform, () => landed++));
            yield return new WaitForSeconds(particleDelay);
        }
        while (landed < _count)
            yield return null;
        _target.Show(_value);
        _target.FinalPulse();
    }

    private IEnumerator Fly(Image _particle, Vector3 _from, Transform _to, Action _onLanded)
    {
        Transform t = _particle.transform;
        for (float k = 0f; k < 1f; k += Time.deltaTime / flightTime)
        {
            t.position = Vector3.Lerp(_from, _to.position, Easing.easeInOutCirc(0f, 1f, k));
            yield return null;
        }
        Destroy(_particle.gameObject);
        _onLanded();
    }
}

using UnityEngine;

/// <summary>
/// A crate on the port's desk standing for one delivery request: the requested item's icon, and a
/// mark once the request is complete. Rewards for the request fly out of it.
/// </summary>
public class BoatBoxes : MonoBehaviour {
    public SpriteRenderer Icon;
    public GameObject CompleteMark;

    /// <summary>
    /// Shows the request, or hides the crate for none.
    /// </summary>
    public void Show(EntityPort.Request _request) {
        gameObject.SetActive(_request != null);
        if (_request == null) {
            return;
        }
        if (Icon != null) {
            Icon.sprite = _request.Item != null && _request.Item.Data != null ? _request.Item.Data.icon : null;
        }
        if (CompleteMark != null) {
            CompleteMark.SetActive(_request.IsComplete);
        }
    }
}

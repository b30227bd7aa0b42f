using UnityEngine;

/// <summary>
/// A crate on the port's desk standing for one delivery request: the requested item's icon, and a
/// mark once the request is complete. A tap loads the request; rewards for it fly out of it.
/// </summary>
public class BoatBoxes : MonoBehaviour, IClickable {
    public SpriteRenderer Icon;
    public GameObject CompleteMark;

    private EntityPort.Request request;

    /// <summary>
    /// Shows the request, or hides the crate for none.
    /// </summary>
    public void Show(EntityPort.Request _request) {
        request = _request;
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

    public void OnTap() {
        GetComponentInParent<DeskShipController>().Load(request);
    }
}

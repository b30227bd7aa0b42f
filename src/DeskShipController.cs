using System;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// The port's desk: one crate (BoatBoxes) per delivery request, kept in step with the port's
/// requests.
/// </summary>
public class DeskShipController : MonoBehaviour, IEntityView {
    public BoatBoxes[] Boxes = new BoatBoxes[0];

    private EntityPort port;

    public void Init(EntityBase _base, EntityData _data) {
        Unsubscribe();
        port = _base as EntityPort;
        if (port != null) {
            port.OnGenerate += Refresh;
            port.OnGotReward += Refresh;
            port.OnRewardTaken += Refresh;
            port.OnShipReturn += Refresh;
        }
        Refresh();
    }

    private void OnDestroy() {
        Unsubscribe();
    }

    private void Unsubscribe() {
        if (port == null) {
            return;
        }
        port.OnGenerate -= Refresh;
        port.OnGotReward -= Refresh;
        port.OnRewardTaken -= Refresh;
        port.OnShipReturn -= Refresh;
        port = null;
    }

    /// <summary>
    /// The crate of the request, or null when it has none.
    /// </summary>
    public BoatBoxes GetBox(EntityPort.Request _request) {
        if (port == null || port.Requests == null || _request == null) {
            return null;
        }
        return Boxes.Get(Array.IndexOf(port.Requests, _request), null);
    }

    private void Refresh() {
        for (int i = 0; i < Boxes.Length; i++) {
            if (Boxes[i] == null) {
                continue;
            }
            var request = port == null || port.Requests == null ? null : port.Requests.Get(i, null);
            Boxes[i].Show(request);
        }
    }
}

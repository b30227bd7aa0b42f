/*
 * Static helpers for switching a list of GameObjects on or off and for destroying every object
 * that carries a given component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    public static class Helper
    {
        public static void SetActiveGameObjects (IList<GameObject> objects, bool active)
        {
            foreach (var go in objects)
            {
                // Skips objects already in the wanted state.
                if (go.activeSelf != active)
                {
                    go.SetActive(active);
                }
            }    
        }

        public static void DestroyChildsOfGameObject<T> (GameObject go) where T : MonoBehaviour
        {
            // Includes inactive objects and go itself, so go is destroyed too if it has a T.
            T[] objs = go.GetComponentsInChildren<T> (true);
            
            for (int i=0 ; i<objs.Length ; ++i)
            {
                GameObject.Destroy (objs[i].gameObject);
            }
        }
    }
}

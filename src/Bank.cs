/*
 * Starts an in-app purchase of a virtual good by its tag, logging an error and stopping when the
 * bundle is null.
 */
using Mimenia.SDK.IAP;
using UnityEngine;

public class Bank : MonoBehaviour
{
    public static void Buy(VirtualGood bundle)
    {
        if (bundle == null)
        {
            Debug.LogError("Bundle do not exists");
            return;
        }
        IAPWrapper.Purchase(bundle.tag);
    }
}

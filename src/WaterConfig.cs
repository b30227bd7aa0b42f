/*
 * Finds four scene objects by name when the component starts and offers one public method per
 * object that flips it between active and inactive. Any references set in the inspector are
 * overwritten in Start.
 */
using UnityEngine;

public class WaterConfig : MonoBehaviour {

    public GameObject waterObj;
    public GameObject riversObj;
    public GameObject stoneObj;
    public GameObject lightObj;

    void Start () {
        // GameObject.Find returns only active objects, so each name must match an object that is
        // active at Start. Otherwise the field is null and its toggle throws.
        waterObj = GameObject.Find("Water");
        riversObj = GameObject.Find("Rivers");
        stoneObj = GameObject.Find("map_newRock4_1_kuskami3_2_export");
        lightObj = GameObject.Find("Directional light");
    }

    void Update () {
	
	}

    public void CheckWater()
    {
        if (waterObj.activeSelf)
        {
            waterObj.SetActive(false);
        }
        else
        {
            waterObj.SetActive(true);
        }
    }

    public void CheckRivers()
    {
        if (riversObj.activeSelf)
        {
            riversObj.SetActive(false);
        }
        else
        {
            riversObj.SetActive(true);
        }
    }

    public void CheckStone()
    {
        if (stoneObj.activeSelf)
        {
            stoneObj.SetActive(false);
        }
        else
        {
            stoneObj.SetActive(true);
        }
    }

    public void CheckLight()
    {
        if (lightObj.activeSelf)
        {
            lightObj.SetActive(false);
        }
        else
        {
            lightObj.SetActive(true);
        }
    }
}

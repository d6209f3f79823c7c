using UnityEngine;

public class MyVehicleProp : MonoBehaviour
{
    public int vehId = 1;
    public int lives = 3;
    public GameObject[] HideInGame;

    public bool isColorChangeable = false;
    public Material vehMaterial;
    public Texture[] vehTextures;
    public Material extraVehMaterial;
    public Texture[] extraVehTextures;

    public GameObject[] hornObjs;
    public GameObject HeadLightProjector;

    // A percent of the coins earned, added as extra cash on the result screen.
    public float extraCashPercent = 0f;
}

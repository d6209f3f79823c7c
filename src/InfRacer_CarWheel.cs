/*
 * Spins the wheel about its x axis each frame by curSpeed degrees, and does nothing if no object
 * tagged "GameM" was found in Start.
 */
using UnityEngine;

public class InfRacer_CarWheel : MonoBehaviour
{
    private InfRacer_GameManager gameManager;

    void Start()
    {
        GameObject gmObj = GameObject.FindGameObjectWithTag("GameM");
        if (gmObj)
        {
            gameManager = gmObj.GetComponent<InfRacer_GameManager>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (gameManager)
        {
            transform.Rotate(Vector3.right * gameManager.curSpeed);
        }
    }
}

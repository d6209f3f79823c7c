using UnityEngine;

public class InputControlButton : MonoBehaviour
{
    public static bool isLeftPressed = false;
    public static bool isRightPressed = false;
    public static bool isAccelPressed = false;
    public static bool isBrakePressed = false;

    private InfRacer_GameManager gameManager;

    void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameM").GetComponent<InfRacer_GameManager>();
    }

    // Update is called once per frame
    void Update()
    {
        // Each pedal handler moves accelFactor by one frame's worth, so the held pedal's handler is
        // repeated every frame; with neither held the car coasts.
        if (isAccelPressed)
        {
            gameManager.OnAccelApplied();
        }
        else if (isBrakePressed)
        {
            gameManager.OnBrakeApplied();
        }
        else
        {
            gameManager.OnAccelReleased();
        }
    }
}

using UnityEngine;

public class InfRacer_TrafficVeh : MonoBehaviour
{
    public float speed = 20f;
    // How far behind the player a car goes before it is removed.
    public float removeBehindDist = 30f;

    int direction = 0;
    private InfRacer_GameManager gameManager;
    private Transform playerVeh;

    void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameM").GetComponent<InfRacer_GameManager>();
        playerVeh = GameObject.FindGameObjectWithTag("Player").transform;
    }

    // 1 makes the car oncoming.
    public void SetDirection(int dir)
    {
        direction = dir;
    }

    // Update is called once per frame
    void Update()
    {
        // The player car only moves sideways, so the road comes to it: a car moves back by the
        // player's speed less its own, or plus its own when it is oncoming.
        float relSpeed = (direction == 1) ? gameManager.curSpeed + speed : gameManager.curSpeed - speed;
        transform.position += Vector3.back * (relSpeed * Time.deltaTime);

        // Removing the cars left behind lets new ones in under the traffic cap.
        if (transform.position.z < playerVeh.position.z - removeBehindDist)
        {
            Destroy(gameObject);
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.transform.CompareTag("Player"))
        {
            gameManager.UpdateCloseCalls(transform.position);
        }
    }
}

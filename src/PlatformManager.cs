using UnityEngine;

public class PlatformManager : MonoBehaviour
{
    public static PlatformManager instance;

    // One environment per combined environment and weather id from 1 to 12, in the order of
    // InfRacer_GameManager.InfiniteRacer_GameEnvironments.
    public GameObject[] Envis;

    void Awake()
    {
        instance = this;
    }

    public void LoadEnvi(int id)
    {
        for (int i = 0; i < Envis.Length; i++)
        {
            Envis[i].SetActive(i == id - 1);
        }
    }
}

/*
 * Spawns level tiles ahead of the player by picking at random among prefabs whose difficulty is at
 * or below the current level. Each spawn may first remove the oldest tile if the player is more
 * than 100 units past it. In tutorial mode nothing spawns or is removed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class LevelGenTile
{
    public GameObject prefab;
    /// <summary>
    /// The lowest current difficulty at which this prefab can be chosen.
    /// </summary>
    public int difficulty;
}

public class LevelGen : MonoBehaviour
{
    [SerializeField]
    private List<LevelGenTile> tilePrefabs;
    [SerializeField]
    private bool isTutorial;
    /// <summary>
    /// Spawned tiles in spawn order, so the oldest is at the front.
    /// </summary>
    private Queue<GameObject> lastInstances;
    public GameObject player;
    private int currentDifficulty = 1;
    private float destroyDistance = 100f;

    void Awake()
    {
        lastInstances = new Queue<GameObject>();
    }

    public void resetAll()
    {
        // Destroys every tracked tile and returns the difficulty to 1.
        foreach (GameObject item in lastInstances)
        {
            Destroy(item);
        }
        lastInstances.Clear();
        currentDifficulty = 1;
    }
    public int getDifficulty()
    {
        return currentDifficulty;
    }

    public void setDifficulty(int newDiff)
    {
        currentDifficulty = newDiff;
    }

    public void SpawnNextTile(float SpawnOffset, Transform spawnTransform)
    {
        if (isTutorial)
        {
            return;
        }
        // If there are any instances of tiles that are wayyy back that will never come back, kill 'em
        if (lastInstances.Count > 0)
        {
            // Only the front tile is checked, so at most one is removed per call: with the player
            // at x = 250 and the oldest tile at 140, the gap of 110 exceeds 100.
            if (player.transform.position.x - lastInstances.Peek().transform.position.x > destroyDistance)
            {
                Destroy(lastInstances.Dequeue());
            }
        }
        // Get all LevelGenTile structures where the difficulty is <= current
        List<LevelGenTile> validTiles = tilePrefabs.Where(pair => pair.difficulty <= currentDifficulty).ToList();

        // Choose one at random
        int randomIndex = Random.Range(0, validTiles.Count);
        // The integer Random.Range excludes its maximum. If no tile qualifies, the list is empty
        // and this index throws. New tiles always spawn at y = 8.
        GameObject levelTile = validTiles[randomIndex].prefab;

        // Spawn it
        lastInstances.Enqueue(Instantiate(levelTile, new Vector3(spawnTransform.position.x + SpawnOffset, 8, 0), Quaternion.identity));
    }
}

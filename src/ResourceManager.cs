/*
 * Loads the chosen map scene additively. Unless LobbyController.isMech is set, it also fills a
 * grid over the map bounds with copper, iron, gold and diamond objects wherever Perlin noise is
 * above each ore's threshold. Seed, map and removal requests go to the server as commands, and the
 * server relays them by RPC to every client. Each client applies the value to the ResourceManager
 * on its own local player object, so clients holding the same seed and map build the same layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

public class ResourceManager : NetworkBehaviour
{
    [SerializeField]
    private GameObject ironPrefab;
    [SerializeField]
    private GameObject copperPrefab;
    [SerializeField]
    private GameObject goldPrefab;
    [SerializeField]
    private GameObject diamondPrefab;

    private float noiseSeed;
    Vector3 spawnOffset = new Vector3 (0.0f, -10.0f, 0.0f);

    Bounds mapBounds = new Bounds 
    {
        min = new Unity.Mathematics.float2(-24.9f, -10.0f),
        max = new Unity.Mathematics.float2(24.9f, 9.5f)
    };

    const float noiseScale = 0.3f;
    const float resourceDensity = 6.0f;

    Dictionary<Vector2, GameObject> resourceLocations;
    GameObject resourceParent;

    /// <summary>
    /// This map is used until SetMap accepts another. Indexes outside the range of scenes in the
    /// build settings are ignored.
    /// </summary>
    int mapIndex = 6;

    [Command]
    public void CmdSetSeed(float a_seed)
    {
        RpcSetSeed(a_seed);
    }

    [ClientRpc]
    void RpcSetSeed(float a_seed)
    {
        NetworkClient.connection.identity.gameObject.GetComponent<ResourceManager>().SetSeed(a_seed);
    }

    void SetSeed(float a_seed)
    {
        noiseSeed = a_seed;
    }

    [Command]
    public void CmdSetMap(int a_mapIndex)
    {
        if (!IsValidMapIndex(a_mapIndex)) return;
        RpcSetMap(a_mapIndex);
    }

    [ClientRpc]
    void RpcSetMap(int a_mapIndex)
    {
        NetworkClient.connection.identity.gameObject.GetComponent<ResourceManager>().SetMap(a_mapIndex);
    }

    void SetMap(int a_mapIndex)
    {
        if (!IsValidMapIndex(a_mapIndex)) return;
        mapIndex = a_mapIndex;
    }

    private static bool IsValidMapIndex(int a_mapIndex)
    {
        return a_mapIndex >= 0 && a_mapIndex < SceneManager.sceneCountInBuildSettings;
    }

    public void Spawn()
    {
        SceneManager.LoadSceneAsync(mapIndex, LoadSceneMode.Additive);

        if (LobbyController.isMech) return;

        resourceLocations = new Dictionary<Vector2, GameObject>();

        resourceParent = new GameObject();
        resourceParent.name = "Resources";

        // Each ore samples the noise 1000 further along than the ore before it, which gives it its
        // own pattern. Earlier ores claim cells first, so a cell above both copper's 0.7 and
        // iron's 0.75 stays copper.
        SpawnResource(copperPrefab, 0.7f);
        noiseSeed += 1000;
        SpawnResource(ironPrefab, 0.75f);
        noiseSeed += 1000;
        SpawnResource(goldPrefab, 0.81f);
        noiseSeed += 1000;
        SpawnResource(diamondPrefab, 0.83f);
    }

    void SpawnResource(GameObject a_resourcePrefab, float a_rarity)
    {
        // The step is 1/6 unit, so about 299 columns from -24.9 to 24.9 and 117 rows from -10 to
        // 9.5 are tested.
        for (float x = mapBounds.min.x; x < mapBounds.max.x; x += 1.0f / resourceDensity)
        {
            for (float y = mapBounds.min.y; y < mapBounds.max.y; y += 1.0f / resourceDensity)
            {
                var location = spawnOffset + new Vector3(x, y) + ironPrefab.transform.localScale * 0.25f;
                // The key is a Vector2, so z is dropped and a key matches only the exact same x
                // and y floats.
                if (resourceLocations.ContainsKey(location)) continue;

                if (Mathf.PerlinNoise(noiseSeed + x * noiseScale, noiseSeed + y * noiseScale) > a_rarity)
                {
                    var resource = Instantiate(a_resourcePrefab, location, Quaternion.identity, resourceParent.transform);
                    resourceLocations.Add(location, resource);
                }
            }
        }
    }

    [Command]
    public void CmdDestroyResource(Vector2 a_resourceLocation)
    {
        RpcDestroyResource(a_resourceLocation);
    }

    [ClientRpc]
    void RpcDestroyResource(Vector2 a_resourceLocation)
    {
        NetworkClient.connection.identity.gameObject.GetComponent<ResourceManager>().DestroyResource(a_resourceLocation);
    }

    public void DestroyResource(Vector2 a_resourceLocation)
    {
        if (LobbyController.isMech) return;

        // A location with no entry is ignored, so callers must pass the same x and y produced
        // during spawning, offset included.
        if (resourceLocations.ContainsKey(a_resourceLocation))
        {
            Destroy(resourceLocations[a_resourceLocation]);
        }
    }
}

/*
 * This spawner acts only on the host. It instantiates the coin prefab at the spawn point and
 * spawns it over the network, and on other clients the call does nothing.
 */
using UnityEngine;

public class CoinManager : Framework.SingletonBehaviour<CoinManager>
{
    [SerializeField] private Coin _coinPrefab;
    [SerializeField] private Transform _coinSpawnPosition;

    public void SpawnCoin()
    {
        if (RoundManager.LocalParticipant.AssociatedUnit.IsHost)
        {
            Coin coin = Instantiate(_coinPrefab);
            // The position is set before Spawn, so the coin is placed at the spawn point when it
            // is spawned.
            coin.transform.position = _coinSpawnPosition.position;
            // The true argument tells Netcode to destroy the coin along with its scene.
            coin.GetComponent<Unity.Netcode.NetworkObject>().Spawn(true);
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DefaultNamespace.Global
{
    /// <summary>
    /// The zombie waves. After waveDelay a wave comes, and the next one waveDelay after the last of
    /// it has died. A wave is baseWaveSize plus zombiesPerSavedShip for every ship the minigame has
    /// saved; a penalty wave of the same size comes at once, beside the running ones.
    /// </summary>
    public sealed class GameManager : MonoBehaviour
    {
        [SerializeField] private Zombie.Zombie zombiePrefab;
        [SerializeField] private Transform[] spawnPoints;
        [SerializeField, Min(0)] private float waveDelay = 8f;
        [SerializeField, Min(0)] private int baseWaveSize = 3;
        [SerializeField, Min(0)] private int zombiesPerSavedShip = 1;
        [SerializeField, Min(0)] private float spawnInterval = 0.65f;
        private int savedShips;
        private int spawned;

        private int WaveSize => baseWaveSize + zombiesPerSavedShip * savedShips;

        public void SetSavedShips(int count) => savedShips = count;

        private bool CanSpawn => zombiePrefab && spawnPoints.Length > 0;

        public void RequestPenaltyWave()
        {
            if (isActiveAndEnabled && CanSpawn) StartCoroutine(SpawnWave(WaveSize));
        }

        private IEnumerator Start()
        {
            // Without a prefab or a spawn point no waves run.
            if (!CanSpawn) yield break;
            var wave = new List<Zombie.Zombie>();
            while (true)
            {
                yield return new WaitForSeconds(waveDelay);
                yield return SpawnWave(WaveSize, wave);
                // Destroyed zombies compare equal to null, so this waits for the whole wave to die.
                yield return new WaitUntil(() => wave.TrueForAll(zombie => !zombie));
                wave.Clear();
            }
        }

        private IEnumerator SpawnWave(int size, List<Zombie.Zombie> wave = null)
        {
            for (int index = 0; index < size; index++)
            {
                // Spawn points cycle across waves, so each wave starts where the last one stopped.
                var point = spawnPoints[spawned++ % spawnPoints.Length];
                var zombie = Instantiate(zombiePrefab, point.position, point.rotation);
                wave?.Add(zombie);
                yield return new WaitForSeconds(spawnInterval);
            }
        }
    }
}

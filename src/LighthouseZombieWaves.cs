/*
 * Runs the waves in order. After waveDelay it spawns each wave's zombies 0.65 s apart, cycling
 * through the spawn points, and waits until every one is destroyed. After the last wave it yields
 * what helicopterArrival.Play returns.
 */
using DefaultNamespace.Audio;
using System.Collections;
using UnityEngine;

public sealed class LighthouseZombieWaves : MonoBehaviour
{
	[SerializeField] private LighthouseZombie zombiePrefab;
	[SerializeField] private Transform player;
	[SerializeField] private Transform[] spawnPoints;
	[SerializeField] private HelicopterArrival helicopterArrival;
	[SerializeField] private int[] waveSizes = { 2, 3, 4 };
	[SerializeField, Min(0)] private float waveDelay = 4f;
	[SerializeField] private HarborFence fence;
	private IEnumerator Start()
	{
		if (!zombiePrefab || !player || spawnPoints.Length == 0) yield break;
		foreach (var size in waveSizes)
		{
			yield return new WaitForSeconds(waveDelay);
			var zombies = new LighthouseZombie[Mathf.Max(0, size)];
			for (var index = 0; index < zombies.Length; index++)
			{
				var point = spawnPoints[index % spawnPoints.Length];
				zombies[index] = Instantiate(zombiePrefab, point.position, point.rotation);
				zombies[index].SetTarget(player, fence);
				yield return new WaitForSeconds(0.65f);
			}
			// Destroyed Unity objects compare as null, so !zombie turns true once each is gone. A
			// size of zero or less ends the wave right after its delay.
			yield return new WaitUntil(() => System.Array.TrueForAll(zombies, zombie => !zombie));
		}
		if (helicopterArrival)
			yield return helicopterArrival.Play();
	}
}

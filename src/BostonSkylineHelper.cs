/*
 * Swaps every renderer in skylineRenderers between a normal and a night material. The swap runs in
 * a coroutine that changes one renderer per frame, so a long list is spread over several frames
 * instead of one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BostonSkylineHelper : MonoBehaviour
{
		public List<MeshRenderer> skylineRenderers = new List<MeshRenderer>();
		public Material normalMaterial, nightMaterial;

		bool isNight = false;

		public void ShowNightSkyline()
		{
				isNight = true;
				StartCoroutine(SetNightSkyline());
		}

		public void ShowNormalSkyline()
		{
				isNight = false;
				StartCoroutine(SetDefaultSkyline());
		}

		IEnumerator SetNightSkyline()
		{
				ToastManager.instance.showToast("setting night skiline " + skylineRenderers.Count);
				for (int i = 0; i < skylineRenderers.Count; i++)
				{
						// Assigning .material gives each renderer its own material instance rather
						// than changing the shared asset.
						skylineRenderers[i].material = nightMaterial;
						yield return null;
				}
		}

		IEnumerator SetDefaultSkyline()
		{
				for (int i = 0; i < skylineRenderers.Count; i++)
				{
						skylineRenderers[i].material = normalMaterial;
						yield return null;
				}
		}

}

/*
 * Plays splash waves where the map water is clicked, using a static stack of twelve pooled wave
 * objects. LaunchAnimatedWave builds the pool when it is missing or its top entry is null, pops a
 * wave, positions it by raycasting against the given collider, starts its animator and plays one
 * of three splash sounds. WaterWave.OnAnimationEnded deactivates the wave and pushes it back on
 * the stack.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.AssetLib;
using Assets.game.Components;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.views.Map.BattlePreview;
using UnityEngine;

namespace Assets.game.views.Map
{
  public class WaterWave : MonoBehaviour
  {
    public void OnAnimationEnded()
    {
      gameObject.SetActive(false);
      gameObject.name = "Map Wave [In Pool]";
      WaterWaveController.WavesPool.Push(gameObject);
    }
  }

  public class WaterWaveController : MonoBehaviour
  {
    private const int PoolSize = 12;
    public static Stack<GameObject> WavesPool;
    private static Camera _camera;

    public static void LaunchAnimatedWave(Transform parentTransform, StateManager stateManager, Vector3 clickPosition, BoxCollider collider)
    {
      // FirstOrDefault returns the stack's top element. Under Unity's null comparison a destroyed
      // object counts as null, so a pool of destroyed waves is rebuilt. An empty stack, as when
      // all twelve waves are playing, also triggers a rebuild.
      if ((WavesPool == null) || (WavesPool.FirstOrDefault() == null))
      {
        CreatePool(parentTransform, stateManager);
      }

      if (WavesPool == null)
      {
        return;
      }

      // The stack stays empty when the wave asset failed to load, and then no wave plays.
      if (WavesPool.Count > 0)
      {
        var waveGameObject = WavesPool.Pop();
        StartAnimation(stateManager, clickPosition, waveGameObject, collider);
      }
    }

    private static void StartAnimation(StateManager stateManager, Vector3 clickPosition, GameObject waveGameObject, BoxCollider collider)
    {
      waveGameObject.name = "Map Wave [Animated]";
      SetWavePosition(clickPosition, waveGameObject, collider);
      waveGameObject.SetActive(true);
      var animator = waveGameObject.GetComponent<Animator>();
      animator.SetTrigger("StartWave");
      // The integer Random.Range excludes its maximum, so the sound is water_splash_1, _2 or _3.
      stateManager.SoundManager.PlayFxSound("water_splash_" + Random.Range(1, 4));
    }

    private static void SetWavePosition(Vector3 clickPosition, GameObject waveGameObject, BoxCollider collider)
    {
      // The camera is set in CreatePool; without it the wave keeps its previous position.
      if (_camera == null)
      {
        return;
      }

      Ray ray = _camera.ScreenPointToRay(clickPosition);
      // The ray is limited to the collider's own layer and to 100 units.
      int mask = 1 << collider.gameObject.layer;
      RaycastHit hitInfo;

      Physics.Raycast(ray, out hitInfo, 100, mask);

      // Only a hit on this exact collider moves the wave; z is set to 0.
      if (hitInfo.collider == collider)
      {
        waveGameObject.transform.position = new Vector3(hitInfo.point.x, hitInfo.point.y);
      }
    }

    private static void CreatePool(Transform parentTransform, StateManager stateManager)
    {
      WavesPool = new Stack<GameObject>();

      ContentView wavesContentView = stateManager.Views.ContentsView["map_waves"];
      // The callback is empty; the asset returned directly is what the pool uses.
      var wavesAssetBundle = AssetManager.LoadAsset(wavesContentView.Prefab, wavesContentView.Path,  wavesContentView.Extension,
                        wavesContentView.Source, typeof(GameObject), obj => { });

      _camera = stateManager.Display.GameCamera;

      if (wavesAssetBundle != null)
      {
        var poolGameObject = new GameObject("Map Waves Pool");
        // Expects a child named "Root" under the parent, and adds a WaterWaveController to it.
        var rootTransform = parentTransform.FindChild("Root").transform;
        poolGameObject.transform.parent = rootTransform;
        rootTransform.gameObject.AddComponent<WaterWaveController>();

        poolGameObject.transform.localPosition = Vector3.zero;
        poolGameObject.transform.localScale = Vector3.one;

        var parentPoolTransform = poolGameObject.transform;

        for (var i = 0; i < PoolSize; ++i)
        {
          var waveGameObject = Instantiate(wavesAssetBundle) as GameObject;
          if (waveGameObject != null)
          {
            waveGameObject.name = "Map Wave [In Pool]";
            waveGameObject.SetActive(false);
            waveGameObject.transform.parent = parentPoolTransform;
            // Every pooled wave is scaled to 3, 3, 0.
            waveGameObject.transform.localScale = new Vector3(3, 3, 0);
            WavesPool.Push(waveGameObject);
          }
        }
      }
    }
  }
}

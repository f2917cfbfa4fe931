/*
 * Loads scenes asynchronously behind a loading screen and registers itself as the UI service's
 * scene loader on Awake. The loading screen is reference-counted: the prefab is instantiated
 * lazily under this object, shown when the count goes from 0 to 1 and hidden when it returns to 0.
 * LoadSceneAsync raises that count and a gameplay pause request, then starts a coroutine. The
 * coroutine shuts services down, waits for the load and, when unloading, shuts down again, unloads
 * the previous scene by path and frees unused assets.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Helpers
{
  public class AsyncSceneLoader : MonoBehaviour
  {
    public GameObject LoadingScreenPrefab;

    private GameObject mLoadingScreenInstance;
    private int mLoadingScreenRequests;

    private void Awake()
    {
      if (Services.UI != null)
      {
        Services.UI.SceneLoader = this;
      }
    }

    public void IncLoadingScreenRequests()
    {
      mLoadingScreenRequests++;
      // Only the step from 0 to 1 touches the instance; further requests just add to the count.
      if(mLoadingScreenRequests == 1)
      {
        if(mLoadingScreenInstance == null)
        {
          mLoadingScreenInstance = Instantiate(LoadingScreenPrefab, transform);
        }
        mLoadingScreenInstance.SetActive(true);
      }
    }

    public void DecLoadingScreenRequests()
    {
      mLoadingScreenRequests--;
      // The instance is also created here, so a decrement that reaches 0 without an earlier show
      // still leaves a hidden instance. The count uses exact equality, so after it goes negative,
      // an increment to 0 does not show the screen.
      if(mLoadingScreenRequests == 0)
      {
        if(mLoadingScreenInstance == null)
        {
          mLoadingScreenInstance = Instantiate(LoadingScreenPrefab, transform);
        }
        mLoadingScreenInstance.SetActive(false);
      }
    }

    public bool IsLoadingScreenVisible()
    {
      return mLoadingScreenInstance != null && mLoadingScreenInstance.activeInHierarchy;
    }

    public void LoadSceneAsync(string sceneName, bool unloadPreviousScene = true)
    {
      IncLoadingScreenRequests();
      if (Services.DateTime != null)
      {
        Services.DateTime.IncGameplayPauseRequest();
      }
      StartCoroutine(LoadSceneCoroutine(sceneName, unloadPreviousScene));
    }

    private IEnumerator LoadSceneCoroutine(string levelName, bool unloadPreviousScene)
    {
      // The path is captured before loading because the active scene changes once the new scene is
      // loaded.
      string previousScene = SceneManager.GetActiveScene().path;

      if (unloadPreviousScene)
      {
        Services.ShutDown();
      }

      AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(levelName);
      // Yields once before polling, so the operation gets at least one frame before isDone is
      // checked.
      yield return null;
      while (!asyncLoad.isDone)
      {
        yield return null;
      }

      if (unloadPreviousScene)
      {
        Services.ShutDown();

        AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(previousScene);
        yield return null;
        // UnloadSceneAsync returns null when the scene is no longer loaded, and the null check
        // lets the loop end at once in that case.
        while (asyncUnload != null && !asyncUnload.isDone)
        {
          yield return null;
        }

        AsyncOperation unloadUnused = Resources.UnloadUnusedAssets();
        yield return null;
        while (!unloadUnused.isDone)
        {
          yield return null;
        }
      }
    }
  }
}

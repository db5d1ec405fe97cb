using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    /// <summary>
    /// Runs in a scene loaded additively. It makes this scene active, unloads the one that was
    /// active, and then removes itself.
    /// </summary>
    void Start()
    {
        Scene active_scene = SceneManager.GetActiveScene();
        // A scene loaded on its own is already active, so there is nothing to unload.
        if(active_scene == gameObject.scene) //This script is part of the first scene to load, so this is all we need.
            return;

        SceneManager.SetActiveScene(gameObject.scene);
        SceneManager.UnloadSceneAsync(active_scene); //No callback, but this should work nicely.
        Destroy(this);
    }

    public static void LoadGameScene(GameObject[] moveToScene = null)
    {
        SceneManager.LoadScene("InGame", LoadSceneMode.Additive);
        // The scene handle is usable right away even though the additive load completes on the
        // next frame.
        Scene gameScene = SceneManager.GetSceneByName("InGame");
        if(moveToScene != null)
        {
            foreach (GameObject o in moveToScene)
            {
                // Only root objects can be moved between scenes, so each object is detached first.
                o.transform.SetParent(null);
                SceneManager.MoveGameObjectToScene(o, gameScene);
            }
        }
    }

    public static void LoadMenuScene()
    {
        SceneManager.LoadScene("MainMenu", LoadSceneMode.Additive);
    }
}

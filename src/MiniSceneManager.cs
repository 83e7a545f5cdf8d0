using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Keeps FungusScene active while location scenes are swapped in and out additively.
/// </summary>
public class MiniSceneManager : MonoBehaviour
{
    public Texture2D loadingImage;
    readonly List<Scene> _additiveScenes = new List<Scene>();
    void Start()
    {
        // SoundScene is never added to the list, so UnloadAdditiveScenes leaves it loaded.
        SceneManager.LoadScene("SoundScene",LoadSceneMode.Additive);
        //Sets the FungusScene to the Active Scene so we can have the games UI reliably in every scene
        StartCoroutine(SetActiveWhenLoaded(SceneManager.GetSceneByName("FungusScene")));
    }

    //Each of these methods loads the scenes for a scene transition while unloading the others 
    public void LoadTunnel()
    {
        UnloadAdditiveScenes();
        SceneManager.LoadSceneAsync("InCar",LoadSceneMode.Additive);
        // The scene handle is kept so the next transition unloads this scene.
        _additiveScenes.Add(SceneManager.GetSceneByName("InCar"));
        SceneManager.LoadSceneAsync("Tunnel",LoadSceneMode.Additive);
        //At each scene we add the loaded scene to a list that we then can use to unload those scenes at each transition
        _additiveScenes.Add(SceneManager.GetSceneByName("Tunnel"));
        StartCoroutine(SetActiveWhenLoaded(SceneManager.GetSceneByName("FungusScene")));
    }

    public void LoadHallway()
    {
        UnloadAdditiveScenes();
        SceneManager.LoadScene("Corridor (TJ)",LoadSceneMode.Additive);
        _additiveScenes.Add(SceneManager.GetSceneByName("Corridor (TJ)"));
        StartCoroutine(SetActiveWhenLoaded(SceneManager.GetSceneByName("FungusScene")));
    }

    public void LoadApartment()
    {
        UnloadAdditiveScenes();
        SceneManager.LoadScene("ZenLoApt_Blockout_V3",LoadSceneMode.Additive);
        _additiveScenes.Add(SceneManager.GetSceneByName("ZenLoApt_Blockout_V3"));
        StartCoroutine(SetActiveWhenLoaded(SceneManager.GetSceneByName("FungusScene")));
    }

    //Cycles through the list of added instances and unloads them, usually called before each load Scene call
    public void UnloadAdditiveScenes()
    {
        // Unloads are started but not awaited. Clearing the list makes each scene unload only
        // once.
        foreach (Scene scene in _additiveScenes)
        {
            SceneManager.UnloadSceneAsync(scene);
        }
        _additiveScenes.Clear();
    }

    //Checks to see when a passed in scene is loaded and then sets it to be the active scene
    public IEnumerator SetActiveWhenLoaded(Scene sceneToActivate)
    {
        // Retries every frame until FungusScene is active. While it isn't loaded, SetActiveScene
        // throws and the loop keeps going. If it never loads, the loop never ends.
        while (sceneToActivate != SceneManager.GetActiveScene())
        {
            try 
            {
                SceneManager.SetActiveScene(sceneToActivate);
            } 
            catch (Exception)
            {
                Debug.Log("Scene not loaded yet");
            }
            // Yields only when activation failed, so a success ends without waiting a frame.
            if (sceneToActivate != SceneManager.GetActiveScene())
            {
                yield return null;
            }
        }
    }
    
}

/*
 * Keeps the first Global alive across scene loads, destroys any later copies, and loads the Game
 * scene from Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Global : MonoBehaviour
{
    public static Global instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else {
            if (instance != this)
                Destroy(gameObject);
        }
    }

    private void Start()
    {
        SceneManager.LoadScene("Game");
    }
}

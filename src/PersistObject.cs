using UnityEngine;

/// <summary>
/// Keeps its GameObject alive across scene loads. Awake covers the first load, and Start repeats
/// the same call.
/// </summary>
public class PersistObject : MonoBehaviour 
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

	// Use this for initialization
	private void Start () {
		DontDestroyOnLoad(gameObject);
	}
    
	// Update is called once per frame
	void Update () {
	
	}
}

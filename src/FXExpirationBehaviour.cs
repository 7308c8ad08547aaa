/*
 * Destroys its game object once none of the particle systems found under it at start is alive,
 * checked every frame while shouldDeleteOnFinish is set.
 */
using UnityEngine;

public class FXExpirationBehaviour : MonoBehaviour {

    protected ParticleSystem[] particleSystems;

    public bool shouldDeleteOnFinish = true;

	// Use this for initialization
	void Start () {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {

        if (shouldDeleteOnFinish)
        {
            // If no particle systems were found, allDead stays true and the object is destroyed on
            // the first update.
            bool allDead = true;
            foreach (ParticleSystem sys in particleSystems)
            {
                if (sys.IsAlive())
                {
                    allDead = false;
                    break;
                }
            }
            if (allDead)
            {
                Destroy(gameObject);
            }
        }

	}

}

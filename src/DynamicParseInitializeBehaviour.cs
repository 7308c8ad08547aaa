using Parse;
using UnityEngine;

/* This class just overrides the behaviour in Parse's InitializeBehaviour to support
 * loading the application keys from the platform config.
 */
public class DynamicParseInitializeBehaviour : ParseInitializeBehaviour
{
    #region Unity Callbacks

    public bool Initialized { get; private set; }

    public override void Awake()
    {
        // Get ParseConfig and set keys before the base awake
        var config = PlatformConstants.GetConfig<ParseConfig>();
        // Keys must be set before base.Awake reads them. Without a config, the serialized keys
        // stay.
        if (config != null)
        {
            this.applicationID = config.ApplicationKey;
            this.dotnetKey = config.DotNetKey;
        }

        base.Awake();
    }

    void Start()
    {
        // Set in Start, so it turns true only after Awake, including the base one, has run.
        this.Initialized = true;
    }

    #endregion
}

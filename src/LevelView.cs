/*
 * Displays the level number and experience bar for a user and redraws both on the user's
 * experience-change event. The fill sprite's width is the background sprite's width times the
 * level progress value. When an ExpandToArea on the same object resizes the background, its
 * OnExpanded hook redraws so the fill matches the new width.
 */
using UnityEngine;
using Engine;

public class LevelView : MonoBehaviour
{

    public tk2dTextMesh LevelText;
    public tk2dSlicedSprite FillSlice;
    public tk2dSlicedSprite BackgroundSlice;
    public bool LevelNumberOnly;

    private float BarWidth { get; set; }
    private Engine.User User { get; set; }

	// Use this for initialization
	void Start ()
    {

        var expandScript = GetComponent<ExpandToArea>();
        if (expandScript != null)
        {
            // Redraws after each expansion so the fill follows the resized background.
            expandScript.OnExpanded += () =>
            {
                if (User != null)
                {
                    this.OnExpChanged(User.Exp);
                }
            };
        }
    }

    /// <summary>
    /// Moves the subscription to the new user and draws at once; user must not be null.
    /// </summary>
    public void ListenForChanges(Engine.User user)
    {
        if (this.User != null)
        {
            this.User.OnExpChanged -= OnExpChanged;
        }
        this.User = user;
        user.OnExpChanged += OnExpChanged;
        OnExpChanged(user.Exp);
    }

    void OnDestroy()
    {
        if (this.User != null)
        {
            this.User.OnExpChanged -= OnExpChanged;
        }
    }

    void OnExpChanged(double exp)
    {
        var levelDisplay = Engine.GameConfig.Instance.CalculateLevelForExp(exp);
        if (LevelText != null)
        {
            if (LevelNumberOnly)
            {
                LevelText.text = string.Format("{0}", levelDisplay.Level.LevelNum);

            }
            else
            {
                LevelText.text = string.Format("Level {0}", levelDisplay.Level.LevelNum);

            }
        }

        if (FillSlice != null)
        {
            // A background width of 200 and a Percent of 0.25 give a fill 50 wide.
            FillSlice.dimensions = new Vector2(GetBarWidth() * levelDisplay.Percent, FillSlice.dimensions.y);
        }
    }

    /// <summary>
    /// Rereads the background width on every call so it follows resizes; without a background, the
    /// last cached width is used, and that width starts at zero.
    /// </summary>
    private float GetBarWidth()
    {
        if (BackgroundSlice != null)
        {
            this.BarWidth = BackgroundSlice.dimensions.x;
        }
        return this.BarWidth;
    }

}

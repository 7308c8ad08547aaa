/*
 * Swaps a sprite between a normal and a pressed image picked by State. DefaultImage and
 * OnDownImage are parallel arrays indexed by State. Each must hold an entry for every state used.
 */
using UnityEngine;

public class MultiStateImageButton : MonoBehaviour
{
    public tk2dUIItem ButtonObject;
    public tk2dSprite ImageSprite;
    public string[] DefaultImage;
    public string[] OnDownImage;
    public int State;

    private bool IsDown;

    private void Start()
    {
        ButtonObject.OnRelease += OnRelease;
        ButtonObject.OnDown += OnDown;

        ImageSprite.SetSprite(DefaultImage[State]);
    }

    private void OnRelease()
    {
        IsDown = false;

        UpdateImage();
    }

    private void OnDown()
    {
        IsDown = true;

        UpdateImage();
    }

    public void SetState(int state)
    {
        State = state;

        // The sprite is refreshed at once, keeping the current pressed or released look.
        UpdateImage();
    }

    private void UpdateImage()
    {
        if (IsDown)
        {
            ImageSprite.SetSprite(OnDownImage[State]);
        }
        else
        {
            ImageSprite.SetSprite(DefaultImage[State]);
        }
    }
}

/*
 * Fills a toaster prefab's title, description and sprite from a ToasterConfig and copies its start
 * and end positions; ToasterManager slides the view back to StartPosition when it leaves. Empty
 * config strings or unassigned components leave the prefab's content as it is.
 */
using UnityEngine;
using Assets.SlotMachineLogic;

public class ToasterView : MonoBehaviour 
{
    public const string DiamondImage = "xp_diamond";
    public const string MachineLevelImage = "ui_machine_level";

    public tk2dTextMesh TitleText;
    public tk2dTextMesh DescriptionText;
    public tk2dSprite ImageSprite;

    public Vector3 StartPosition;
    public Vector3 EndPosition;

    public virtual void Populate(ToasterConfig config)
    {
        if (TitleText != null && !string.IsNullOrEmpty(config.Title))
        {
            TitleText.text = config.Title;
        }
        if (DescriptionText != null && !string.IsNullOrEmpty(config.Description))
        {
            DescriptionText.text = config.Description;
        }
        if (ImageSprite != null && !string.IsNullOrEmpty(config.Image))
        {
            ImageSprite.SetSprite(config.Image);
        }
        StartPosition = config.StartPosition;
        EndPosition = config.EndPosition;
    }
}

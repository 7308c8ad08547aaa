/*
 * Measures the combined horizontal span of several text meshes and slides a holder transform
 * sideways by half of how much that span has grown since the first measurement. Start records the
 * baseline width, and Recenter must be called after the texts change to apply the new offset.
 */
using UnityEngine;

public class CenteredText : MonoBehaviour
{
    #region Externals

    public Transform Holder;

    public tk2dTextMesh[] TextFields;

    #endregion

    #region Unity Callbacks

    // Use this for initialization
    void Start ()
    {

        DefaultWidth = CalculateWidth();

	}

    #endregion

    public float Width { get; set; }

    public void Recenter()
    {

        // A zero baseline, as when Start measured empty texts, is measured again here, so that
        // call itself produces no offset.
        if (DefaultWidth == 0)
        {
            DefaultWidth = CalculateWidth();
        }

        Width = CalculateWidth();
        // Example: a baseline of 100 and a new width of 140 give an x offset of 20; narrower text
        // gives a negative offset.
        Vector3 diff = new Vector3(((Width - DefaultWidth) / 2), 0, 0);

        if (Holder != null)
        {
            Holder.localPosition = new Vector3(diff.x, Holder.localPosition.y, Holder.localPosition.z);
        }

    }

    float CalculateWidth()
    {

        // A default Bounds starts at the origin with zero size, so the measured span always
        // includes x = 0 even when every text lies to one side.
        Bounds totalBounds = new Bounds();
        foreach (tk2dTextMesh textMeshField in this.TextFields)
        {
            Bounds textBounds = textMeshField.GetEstimatedMeshBoundsForString(textMeshField.text);
            if (textBounds.min.x < totalBounds.min.x)
            {
                totalBounds.min = new Vector3(textBounds.min.x, 0);
            }
            if (textBounds.max.x > totalBounds.max.x)
            {
                totalBounds.max = new Vector3(textBounds.max.x, 0);
            }
        }
        return (totalBounds.max.x - totalBounds.min.x);

    }

    float DefaultWidth { get; set; }

}

/*
 * Stretches sliced sprites to span the distance between an anchor and a target transform, and
 * keeps chosen objects horizontally centred between the two. It runs in LateUpdate, also in the
 * editor, and redoes the work only when the target has moved since the last pass. It then raises
 * OnExpanded so that dependants such as a level bar can lay themselves out again.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class ExpandToArea : MonoBehaviour
{
    [Serializable]
    public class Entry
    {
        public tk2dSlicedSprite Slice;
        public Vector2 InsetPixels;
    }

    public Entry[] SlicesToExpand;
    public Transform AnchorPosition;
    public Transform TargetPosition;
    public Transform[] ObjectsToCenter;
    public bool ExpandX;
    public bool ExpandY;

    public Action OnExpanded { get; set; }

    private Vector3 CurrentPosition { get; set; }

    float PixelsPerUnit
    {
        get
        {
            var cam = Camera.main.GetComponent<tk2dCamera>();
            return cam.TargetResolution.y / cam.CameraSettings.orthographicSize;
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    void LateUpdate()
    {

        if (TargetPosition == null)
        {
            return;
        }

        // CurrentPosition starts at zero and is stored only after a full pass, so the first frame
        // expands unless the target sits exactly at the origin.
        if (CurrentPosition == TargetPosition.position)
        {
            return;
        }


        // Absolute distances let the target lie on either side of the anchor.
        var diff = TargetPosition.position - AnchorPosition.position;
        var diffAbs = new Vector2(Mathf.Abs(diff.x), Mathf.Abs(diff.y));


        var pixelsPerUnit = 36;

        for (int i = 0; i < SlicesToExpand.Length; i++)
        {
            var slice = SlicesToExpand[i].Slice;
            if (slice == null)
            {
                continue;
            }

            var dimensions = slice.dimensions;
            if (this.ExpandX)
            {
                // World distance is multiplied by the fixed factor and divided by the slice scale,
                // then the inset is removed from both sides: a 10-unit gap at scale 2 with inset 4
                // gives 10*36/2 - 8 = 172.
                dimensions.x = diffAbs.x * pixelsPerUnit * (1 / slice.scale.x);
                dimensions.x -= SlicesToExpand[i].InsetPixels.x * 2;
            }
            if (this.ExpandY)
            {
                dimensions.y = diffAbs.y * pixelsPerUnit * (1 / slice.scale.y);
                dimensions.y -= SlicesToExpand[i].InsetPixels.y * 2;
            }
            slice.dimensions = dimensions;
        }

        for (int j = 0; j < ObjectsToCenter.Length; j++)
        {
            var x = ObjectsToCenter[j].transform.position;
            if (this.ExpandX)
            {
                // Only x is centred, and only when expanding in x; y and z keep their current
                // values.
                x.x = AnchorPosition.position.x + (diff.x / 2);//hardcode to center of the box
            }
            ObjectsToCenter[j].transform.position = x;
        }

        if (OnExpanded != null)
        {
            OnExpanded();
        }

        this.CurrentPosition = TargetPosition.position;
    }
}

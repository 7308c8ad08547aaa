/*
 * Extension that makes a tk2dSprite show a whole texture. It sets the renderer material's main
 * texture and rewrites the mesh's first four UVs to the corners of the unit square, so the mesh
 * needs at least four UVs.
 */
using UnityEngine;

public static class Tk2dUtil
{
    public static void SwitchToTexture(this tk2dSprite sprite, Texture2D texture)
    {
        // Update the texture.
        Renderer renderer = sprite.GetComponent<Renderer>();
        renderer.material.mainTexture = texture;

        // Update the UVs.
        MeshFilter filter = sprite.GetComponent<MeshFilter>();
        Vector2[] uv = filter.sharedMesh.uv;

        uv[0] = new Vector2();
        uv[1] = new Vector2(1f, 0f);
        uv[2] = new Vector2(0f, 1f);
        uv[3] = new Vector2(1f, 1f);

        filter.sharedMesh.uv = uv;
    }
}

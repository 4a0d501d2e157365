/*
 * Editor utilities that detach and reattach the textures of UI atlas materials loaded from
 * Resources/UIAtlas, matched by material name. Unlinking clears the main texture, and for one
 * shader also _AlphaTex, on every material that has no same-named png under
 * Assets/Resources/UIAtlas. Linking loads "<name>.png" and "<name>_mask.png" for each material
 * from a folder, then assigns them by matching texture names.
 */
using System.Collections.Generic;

public class BuildUtil
{
    public static void UnlinkUIAtlasTexture()
    {
        // Passes an empty exception list.
        UnlinkUIAtlasTextureExcept(string.Empty);
    }

    public static void UnlinkUIAtlasTextureExcept(string excepList)
    {
        UnityEngine.Debug.Log("Unlink UIAtlasTexture");
        UnityEngine.Material[] mats = UnityEngine.Resources.LoadAll<UnityEngine.Material>("UIAtlas");

        if (mats == null) {
            UnityEngine.Debug.LogError("materials is null!!!");
            return;
        }
        
        List<UnityEngine.Texture> Temps = new List<UnityEngine.Texture>();
        UnityEngine.Debug.LogWarning ("materials = " + mats.Length);

        for(int i = 0; i < mats.Length; ++i)
        {
            string path = "Assets/Resources/UIAtlas/" + mats[i].name + ".png";
            // Only a material with no same-named png in the Resources atlas folder is unlinked;
            // one that has such a file stays linked and is logged instead.
            if (UnityEngine.Resources.LoadAssetAtPath(path, typeof(UnityEngine.Texture2D)) == null) {
                Temps.Add(mats[i].mainTexture);
                mats[i].mainTexture = null;
                // Only this shader also gets its _AlphaTex slot cleared.
                if(mats[i].shader.name == "TELSAVANShader/NGUI")
                {
                    mats[i].SetTexture("_AlphaTex", null);
                }
            } else {
                UnityEngine.Debug.LogWarning("    @internal link = " + mats[i].name);
            }
        }
    }
    
    
    public static void LinkUIAtlasTexture()
    {
        LinkUIAtlasTexture("Assets/UIAtlas");
    }
    
    
    public static void LinkUIAtlasTexture(string path)
    {
        UnityEngine.Debug.Log ("Link UIAtlasTexture");
        UnityEngine.Material[] mats = UnityEngine.Resources.LoadAll<UnityEngine.Material>("UIAtlas");
        
        if (mats == null) {
            UnityEngine.Debug.LogError("materials is null!!!");
            return;
        }
        
        List<UnityEngine.Texture> Temps = new List<UnityEngine.Texture>();
        
        for(int i = 0; i < mats.Length; ++i)
        {
            // With the default folder, a material named "Main" looks for "Assets/UIAtlas/Main.png"
            // and "Assets/UIAtlas/Main_mask.png".
            string texturePath = path + "/" + mats[i].name + ".png";

            UnityEngine.Texture texture = UnityEngine.Resources.LoadAssetAtPath(texturePath, typeof(UnityEngine.Texture2D)) as UnityEngine.Texture2D;
            if (texture != null) {
                Temps.Add(texture);
            }
            
            // alpha
            texturePath = path + "/" + mats[i].name + "_mask.png";
            texture = UnityEngine.Resources.LoadAssetAtPath(texturePath, typeof(UnityEngine.Texture2D)) as UnityEngine.Texture2D;
            if (texture != null) {
                Temps.Add(texture);
            }
        }
        
        // In this second pass, a texture that was not found leaves that material's current texture
        // unchanged.
        for(int i = 0; i < mats.Length; ++i)
        {
            UnityEngine.Texture temp = FindUIAtlasTexture(mats[i].name, Temps);
            if (temp != null)
            {
                mats[i].mainTexture = temp;
            }
            
            temp = FindUIAtlasTexture(mats[i].name + "_mask", Temps);
            if (temp != null)
            {    
                mats[i].SetTexture("_AlphaTex", temp);
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first texture with an exactly equal name, or null if none has
    /// it.
    /// </summary>
    private static UnityEngine.Texture FindUIAtlasTexture(string name, System.Collections.Generic.List<UnityEngine.Texture> textures)
    {
        foreach (UnityEngine.Texture tex in textures)
        {
            if (tex.name == name)
            {
                return tex;
            }
        }
        
        return null;
    }

}

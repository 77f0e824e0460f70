using System.IO;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Utils;
using UnityEngine;

namespace SealantTool.Items;

/// <summary>
/// An item's own visuals, loaded from the assembly's embedded resources.
/// </summary>
internal static class ItemAssets
{
    /// <summary>
    /// Gives the prefab its own copy of its material to recolor, so the change doesn't reach
    /// other items that share the original material.
    /// </summary>
    internal static Material OwnMaterial(GameObject prefab)
    {
        // Includes inactive children; the first MeshRenderer found is the one recolored.
        MeshRenderer renderer = prefab.GetComponentInChildren<MeshRenderer>(true);
        // Replaces sharedMaterial on the prefab, so every later instance uses the copy.
        return renderer.sharedMaterial = new Material(renderer.sharedMaterial);
    }

    internal static void SetMesh(GameObject prefab, string resource)
    {
        using Stream stream = Open(resource);
        prefab.GetComponentInChildren<MeshFilter>(true).sharedMesh =
            Tool.ObjMesh.Load(stream, Path.GetFileNameWithoutExtension(resource));
    }

    internal static void SetIcon(CustomItem item, string resource)
    {
        Texture2D tex = LoadTexture(resource);
        item.ItemDrop.m_itemData.m_shared.m_icons = new[]
        {
            Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)),
        };
    }

    internal static Texture2D LoadTexture(string resource)
    {
        using Stream stream = Open(resource);
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return AssetUtils.LoadImage(memory.ToArray());
    }

    /// <summary>
    /// Resource names must match the embedded name exactly; a wrong name gives a null stream.
    /// </summary>
    private static Stream Open(string resource) =>
        typeof(ItemAssets).Assembly.GetManifestResourceStream(resource)!;
}

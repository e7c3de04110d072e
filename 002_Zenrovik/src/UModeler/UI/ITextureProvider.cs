/*
 * Loads built-in or path-based textures and reports their size through an out argument.
 */
using UnityEngine;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    public interface ITextureProvider
    {
        Texture2D LoadBuiltInIcon(string name, out Size size);

        Texture2D Load(string path, out Size size);
    }
}

/*
 * Per-folder texture record: a map from file name to file path, the loaded textures by name, and a
 * default flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class AppUserTextures
{
    public bool isDefault;
    public IDictionary<string, string> texturesName = new Dictionary<string, string>();
    public IDictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
}

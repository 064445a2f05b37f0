using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game prompt sprites of one controls scheme, in prompt type order (starting after None).
/// </summary>
[Serializable]
public class PromptsSpriteSet
{
    public List<Sprite> promptSprites;
}

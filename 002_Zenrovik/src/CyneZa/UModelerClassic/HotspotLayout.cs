/*
 * Stores a texture with a list of hotspots, each an arbitrary list of UV points, plus a selected
 * hotspot index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
	[Serializable]
	public class Hotspot
	{
		public List<Vector2> uvs = new List<Vector2>();
	}


	public class HotspotLayout : ScriptableObject
	{
		public Texture2D texture;
		public List<Hotspot> hotspotList = new List<Hotspot>();
		public int selectedHotspotIndex = 0;
	}
}

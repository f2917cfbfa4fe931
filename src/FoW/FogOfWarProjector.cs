using UnityEngine;

namespace FoW
{
	// whether the 3D shape is a circle or a texture
	public enum FogOfWarShapeType { Circle, Box, Texture }
}

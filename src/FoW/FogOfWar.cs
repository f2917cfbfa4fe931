using UnityEngine;
using UnityEngine.Rendering;

namespace FoW
{
	// defines the plane on which the fog will be operating
	public enum FogOfWarPlane { XY, YZ, XZ }

	/// <summary>
	/// Visible only inside this assembly; values are 0, 1 and 2 in declaration order.
	/// </summary>
	internal enum FogOfWarThreadState { Running, Stopping, Stopped }
}

/*
 * Three physics choices, with None as the zero default value.
 */
namespace FoW
{
	public enum FogOfWarPhysics
	{
		None,
		Physics2D,
		Physics3D
	}
}

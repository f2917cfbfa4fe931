/*
 * Three blur kinds, with Gaussian3 as the zero default value.
 */
namespace FoW
{
	public enum FogOfWarBlurType
	{
		Gaussian3,
		Gaussian5,
		Antialias
	};
}

/*
 * Internal contract for map generators that return a two-dimensional grid of floats.
 */
namespace Assets.Scripts.MapGenerator.Abstract
{
    internal interface IMap
	{
		float[,] Generate();
	}
}

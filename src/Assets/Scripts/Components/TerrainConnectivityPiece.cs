/*
 * Labels a terrain piece with an identifier and height and registers it with the terrain service
 * in Start.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class TerrainConnectivityPiece : MonoBehaviour
    {
        public string Identifier;
        public int TerrainHeight;

        private void Start()
        {
            Services.Terrain.RegisterTerrainPiece(this);
        }
    }
}

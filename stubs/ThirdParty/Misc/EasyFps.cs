// Stand-in for the EasyFps frame-rate counter asset: the game only names the type; nothing is displayed.
using UnityEngine;

public class EasyFps : MonoBehaviour
{
}

// Stand-in for Colorful (CC_Base): an image effect on a camera that can be enabled or disabled; nothing is drawn.
using UnityEngine;

public class CC_Base : MonoBehaviour
{
}

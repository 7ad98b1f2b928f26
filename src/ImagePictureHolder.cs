/*
 * Holds only a path string to a UI reference image resource.
 */
using UnityEngine;

public class ImagePictureHolder : MonoBehaviour {
	[Header("UI参考图资源路径")]
	public string pic;
}

// Stand-in for the EasyAR camera device: it opens, starts and stops capturing; there is no camera image.
using UnityEngine;

namespace easyar
{
    public class EasyARCameraDevice : MonoBehaviour
    {
        public bool Opened { get; private set; }
        public bool Capturing { get; private set; }
        public bool OpenAndStart() { Opened = true; Capturing = true; return true; }
        public bool StartCapture() { if (Opened) Capturing = true; return Opened; }
        public bool StopCapture() { Capturing = false; return true; }
    }
}

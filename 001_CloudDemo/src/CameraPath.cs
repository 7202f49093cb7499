using Microsoft.Xna.Framework;

namespace CloudDemo
{
    /// <summary>
    /// One camera waypoint: where the camera sits, what it looks at, and the second of the run at
    /// which it gets there.
    /// </summary>
    public class CameraPath
    {
        private Vector3 pPos;
        private Vector3 pTar;
        private int pTime;

        public CameraPath(Vector3 pos, Vector3 tar, int sec)
        {
            this.pTime = sec;
            this.pPos = pos;
            this.pTar = tar;
        }

        public Vector3 Position
        {
            get { return pPos; }
        }

        public Vector3 Target
        {
            get { return pTar; }
        }

        public int Time
        { 
            get { return pTime; }
        }
    }
}

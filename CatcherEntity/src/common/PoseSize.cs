/*
 * Holds a window's position and size for UI to save as JSON and restore.
 */
namespace CatcherEntity.common
{
    using System.Drawing;

    public class PoseSize
    {
        public Point pos
        {
            get;
            set;
        }

        public Size size
        {
            get;
            set;
        }
    }
}

using System;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;

namespace TestAccel
{
    /// <summary>
    /// Turns an accelerometer reading into the orientation the phone is held in. The reading
    /// points to the ground in the phone's axes: Y is -1 when the phone stands upright and X is
    /// -1 when it lies on its left side (top to the left).
    /// </summary>
    public class AcccelVectorToOrientationConverter
    {
        /// <summary>
        /// The stronger of X and Y decides between portrait and landscape, its sign which way
        /// round; Z (the phone lying flat) is not looked at.
        /// </summary>
        public PageOrientation Convert(Vector3 acceleration)
        {
            if (Math.Abs(acceleration.Y) >= Math.Abs(acceleration.X))
            {
                return acceleration.Y < 0 ? PageOrientation.PortraitUp : PageOrientation.PortraitDown;
            }
            return acceleration.X < 0 ? PageOrientation.LandscapeLeft : PageOrientation.LandscapeRight;
        }
    }
}

/*
 * A slide transition whose animation duration is zero, so it completes instantly.
 */
namespace RaccoonReader.Transitions
{
    public class InstantSlideTransition : SlideTransition
    {
        public override double AnimationDuration
        {
            get
            {
                return 0;
            }
        }
    }
}

/*
 * Maps a value to a color by blending linearly between evenly spaced landmark colors. Inputs are
 * clamped to [0, 1]; with three landmarks, 0.75 gives position 1.5, halfway from the second to the
 * third.
 */
using System;
using System.Drawing;
using System.Linq;
using EnvironmentVariables.Drawing;

namespace EnvironmentVariables
{
    public class ColorBlender : AColorGradientGenerator
    {
        private Color[] colorLandmarks;

        public ColorBlender(params Color[] colorLandmarks)
        {
            this.colorLandmarks = colorLandmarks;
        }

        public override Color getColor(double value)
        {
            value = Math.Min(1, Math.Max(0, value));
            double mapPosition = (double) (colorLandmarks.Length-1) * value;

            int smallerLandmarkIndex =(int)Math.Floor(mapPosition);
            int largerLandmarkIndex = (int)Math.Ceiling(mapPosition);

            smallerLandmarkIndex = Math.Min(colorLandmarks.Length - 1, Math.Max(0, smallerLandmarkIndex));
            largerLandmarkIndex = Math.Min(colorLandmarks.Length - 1, Math.Max(0, largerLandmarkIndex));

            // A position that falls on a landmark, such as 0, 0.5 or 1 with three colors, or any
            // value with one color, returns that landmark unblended.
            if(smallerLandmarkIndex == largerLandmarkIndex)
            {
                return colorLandmarks[smallerLandmarkIndex];
            }
            double amountOfLargerColor = mapPosition - smallerLandmarkIndex;
            return ImageUtil.colorBlend(colorLandmarks[smallerLandmarkIndex], colorLandmarks[largerLandmarkIndex], amountOfLargerColor, 255);
        }
    }
}

/*
 * Checks the implicit conversions between Unity's Color and HSLColor in both directions, including
 * alpha, each to three decimal places, and an RGB to HSL to RGB round trip.
 */
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    public class HSLColorTests
    {
        [Fact]
        public void ConvertsToAndFromColor()
        {
            HSLColor red = new Color(1f, 0f, 0f, 0.5f);
            Assert.Equal(0f, red.h, 3);
            Assert.Equal(1f, red.s, 3);
            Assert.Equal(0.5f, red.l, 3);
            Assert.Equal(0.5f, red.a, 3);
            Assert.Equal(330f, new HSLColor(new Color(1f, 0f, 0.5f)).h, 3);
            Assert.Equal(0f, new HSLColor(new Color(0.4f, 0.4f, 0.4f)).s, 3);

            // Hue 240 at full saturation and lightness 0.25 is a half-strength blue, so r and g
            // come back as 0 and b as 0.5.
            Color back = new HSLColor(240f, 1f, 0.25f);
            Assert.Equal(0f, back.r, 3);
            Assert.Equal(0f, back.g, 3);
            Assert.Equal(0.5f, back.b, 3);
            var source = new Color(0.2f, 0.6f, 0.3f, 1f);
            Color round = (HSLColor)source;
            Assert.Equal(source.r, round.r, 3);
            Assert.Equal(source.g, round.g, 3);
            Assert.Equal(source.b, round.b, 3);
        }
    }
}

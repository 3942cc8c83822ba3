using DewPoint;
using Xunit;

namespace DewPoint.Tests
{
    // The rules under the jobs that need no page.
    public class RuleTests : PhoneTest
    {
        [Theory]
        [InlineData("KPH", 16.09344, 10)]
        [InlineData("MPS", 10, 22.3693629)]
        public void WindConvertsBetweenTheChosenMetricUnitAndMph(string unit, double metric, double mph)
        {
            Settings.WindUnits = unit;
            Assert.Equal(mph, Utils.WindtoMPH(metric), 6);
            Assert.Equal(metric, Utils.WindtoC(mph), 6);
        }

        [Fact]
        public void TemperatureTextConvertsRoundedAndBlankOrBadTextGivesBlank()
        {
            Assert.Equal("10", Utils.sFtoC("50"));
            Assert.Equal("212", Utils.sCtoF("100"));
            Assert.Equal("", Utils.sFtoC(""));
            Assert.Equal("", Utils.sCtoF("warm"));
        }

        [Theory]
        [InlineData(-50, 12, "C")]   // bands 5 and 10 are passed over; D (-76) fails, C (-43) matches
        [InlineData(-80, 12, "D")]
        [InlineData(-16, 15, "B")]   // at a threshold matches it
        [InlineData(-15, 15, "A")]
        [InlineData(-60, 3, "C")]
        [InlineData(-100, 61, "A")]  // above every band
        public void WindChillZoneIsTheFirstMatchingRow(double chill, double speed, string zone)
        {
            Assert.Equal(zone, WindChill.WindChillChartZone(chill, speed));
        }
    }
}

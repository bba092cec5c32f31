/*
 * Builds raw event files and checks that Event.FromDeaPackage and Event.FromOrdinaryEvent decode
 * the date, time, setting values, patient name, custom text and curve points from them. Arrays
 * that are empty or 1292 bytes long must be refused.
 */
using System.IO;
using System.Linq;
using System.Text;
using QuateRel;
using QuateRel.Resources;
using Xunit;

namespace QuateRel.Tests
{
    /// <summary>
    /// The event files' layout, written at the top of Events.xaml.cs.
    /// </summary>
    public class EventTests
    {
        /// <summary>
        /// Header bytes: day 13, month 12, year 26 for 2026, then 18:05:09, the event code,
        /// sensitivity 10, speed 25, and the shock value 200 at byte 12. Points are big-endian
        /// signed 16-bit values, so 0xFF 0xFE gives -2.
        /// </summary>
        private static byte[] EventFile(int size, int patientAt, int pointsAt, byte code)
        {
            byte[] data = new byte[size];
            new byte[] { 13, 12, 26, 18, 5, 9, code, 10, 25, 0, 2, 0, 200 }.CopyTo(data, 0);
            Encoding.ASCII.GetBytes("Maria").CopyTo(data, patientAt);
            // Points 1, -2, 3.
            new byte[] { 0, 1, 0xFF, 0xFE, 0, 3 }.CopyTo(data, pointsAt);
            return data;
        }

        [Fact]
        public void ADeaPackageReadsBackIntoItsEvent()
        {
            // In a DEA package, the patient name starts at byte 13 and the points start at byte
            // 43.
            Event ev = Event.FromDeaPackage(EventFile(Communication.DEA_ISIS_PACKAGES_SIZE, 13, 43, 0x07));

            Assert.Equal("13/12/2026", ev.Date);
            Assert.Equal("18:05:09", ev.Hour);
            Assert.Equal(string.Format(Strings.AppliedShockDataFormat, 200), ev.Data);
            Assert.Equal("Maria", ev.Patient);
            Assert.Equal("10 mm/mV", ev.Sensibility);
            Assert.Equal("25 mm/s", ev.Speed);
            Assert.Equal(Communication.DEA_PACK_POINTS_SIZE, ev.CurvePoints.Length);
            // The file is zero past the three points, so the fourth point is 0.
            Assert.Equal(new double[] { 1, -2, 3, 0 }, ev.CurvePoints.Take(4));
            Assert.Equal(2, ev.CurvePosition);
        }

        [Fact]
        public void AnOrdinaryEventReadsBackWithItsCustomText()
        {
            // In an ordinary event, the patient name starts at byte 60, the custom text at byte
            // 120 and the points at byte 180.
            byte[] file = EventFile(Communication.ORD_EV_PACK_HEADER_SIZE + Communication.ORD_EV_PACK_POINTS_SIZE, 60, 180, 0x0E);
            Encoding.ASCII.GetBytes("Adrenaline").CopyTo(file, 120);

            Event ev = Event.FromOrdinaryEvent(file);

            Assert.Equal(string.Format(Strings.ManualPresonalizaedEventDataFormat, "Adrenaline"), ev.Data);
            Assert.Equal("Maria", ev.Patient);
            // Each point takes two bytes, so the count is half the size of the points block.
            Assert.Equal(Communication.ORD_EV_PACK_POINTS_SIZE / 2, ev.CurvePoints.Length);
            Assert.Equal(-2, ev.CurvePoints[1]);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1292)]
        public void AShortOrEmptyFileIsRefused(int size)
        {
            Assert.Throws<InvalidDataException>(() => Event.FromDeaPackage(new byte[size]));
        }
    }
}

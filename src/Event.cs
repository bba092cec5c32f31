using System.IO;
using System.Text;
using QuateRel.Resources;

namespace QuateRel
{
    /// <summary>
    /// One stored rescue event. Text fields are plain strings, so no date or number format is
    /// checked here.
    /// </summary>
    public class Event
    {
        public string Date { get; set; }
        public string Hour { get; set; }
        public string Data { get; set; }
        public string Patient { get; set; }
        public string Sensibility { get; set; }
        public string Speed { get; set; }
        public double[] CurvePoints { get; set; }
        public double[] CurvePointsIndividual { get; set; }
        public int CurvePosition { get; set; }
        public int CurvePositionTotal { get; set; }
        public float CurveWidth { get; set; }

        /// <summary>
        /// Reads a .dea file, one DEA package as the device sent it (layout at the top of
        /// Events.xaml.cs).
        /// </summary>
        public static Event FromDeaPackage(byte[] package)
        {
            return Read(package, 13, 30, 43, Communication.DEA_PACK_POINTS_SIZE, -1);
        }

        /// <summary>
        /// Reads a .ev file, an ordinary event's header followed by its points.
        /// </summary>
        public static Event FromOrdinaryEvent(byte[] file)
        {
            return Read(file, 60, 60, Communication.ORD_EV_PACK_HEADER_SIZE, Communication.ORD_EV_PACK_POINTS_SIZE / 2, 120);
        }

        /// <summary>
        /// Refuses data shorter than the layout with InvalidDataException. A custom event's text
        /// stands at textAt, when the family has one (else -1).
        /// </summary>
        private static Event Read(byte[] data, int patientAt, int patientLength, int pointsAt, int pointsCount, int textAt)
        {
            if (data.Length < pointsAt + 2 * pointsCount)
                throw new InvalidDataException();

            double[] points = new double[pointsCount];
            for (int i = 0; i < pointsCount; i++)
            {
                points[i] = (short)((data[pointsAt + 2 * i] << 8) | data[pointsAt + 2 * i + 1]);
            }

            return new Event
            {
                Date = string.Format("{0:00}/{1:00}/{2}", data[0], data[1], 2000 + data[2]),
                Hour = string.Format("{0:00}:{1:00}:{2:00}", data[3], data[4], data[5]),
                Data = EventText(data[6], (data[11] << 8) | data[12], textAt < 0 ? string.Empty : Ascii(data, textAt, 60)),
                Patient = Ascii(data, patientAt, patientLength),
                Sensibility = string.Format("{0} mm/mV", data[7]),
                Speed = string.Format("{0} mm/s", data[8]),
                CurvePoints = points,
                CurvePosition = (data[9] << 8) | data[10],
                CurvePositionTotal = pointsCount
            };
        }

        private static string Ascii(byte[] data, int index, int count)
        {
            return Encoding.ASCII.GetString(data, index, count).TrimEnd('\0');
        }

        /// <summary>
        /// The event's text from its code; the events that carry a value format it into their
        /// *DataFormat string.
        /// </summary>
        private static string EventText(byte code, int value, string customText)
        {
            switch (code)
            {
                case 0x01: return string.Format(Strings.TunrOnDataFormat, value);
                case 0x02: return Strings.TurnOff;
                case 0x03: return Strings.Analysing;
                case 0x04: return Strings.IndicatedShock;
                case 0x05: return Strings.NotIndicatedShock;
                case 0x06: return string.Format(Strings.ChargeReadyDataFormat, value);
                case 0x07: return string.Format(Strings.AppliedShockDataFormat, value);
                case 0x08: return Strings.ShockCanceled;
                case 0x09: return string.Format(Strings.LowBatteryDataFormat, value);
                case 0x0A: return Strings.BadContact;
                case 0x0B: return Strings.DisconnectedPaddles;
                case 0x0C: return Strings.SyncOn;
                case 0x0D: return Strings.SyncOff;
                case 0x0E: return string.Format(Strings.ManualPresonalizaedEventDataFormat, customText);
                default: return string.Format("{0} {1}", Strings.Event, code);
            }
        }
    }
}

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
    }
}

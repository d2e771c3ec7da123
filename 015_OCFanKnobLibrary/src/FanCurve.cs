/*
 * One fan curve for a knob mode and fan group: temperature/duty points, an optional temperature
 * tolerance and an optional critical point. FanModeManager looks curves up by the pair of KnobMode
 * and NameType and converts them into controller data.
 */
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    public class FanCurve
    {
        public FanKnobMode KnobMode { get; set; }

        public FanNameType NameType { get; set; }

        public List<FanCurvePoint> PointList { get; set; }

        public short? TemperatureTolerance { get; set; }

        public FanCriticalPoint CriticalPoint { get; set; }

        public FanCurve(FanKnobMode knobMode, FanNameType nameType, List<FanCurvePoint> pointList, short? tempTolerance = null, FanCriticalPoint criticalPoint = null)
        {
            this.KnobMode = knobMode;
            this.NameType = nameType;
            this.PointList = new List<FanCurvePoint>();
            // Points are copied into a new list, so later changes to the caller's list do not
            // reach this curve. The point objects themselves are shared, and a null pointList
            // throws here.
            foreach (FanCurvePoint point in pointList)
            {
                PointList.Add(point);
            }
            this.TemperatureTolerance = tempTolerance;
            this.CriticalPoint = criticalPoint;
        }

        public FanCurve()
        {
            this.KnobMode = FanKnobMode.Gaming;
            this.NameType = FanNameType.Cpu;
            this.PointList = new List<FanCurvePoint>();
            this.TemperatureTolerance = null;
            this.CriticalPoint = null;
        }
    }
}

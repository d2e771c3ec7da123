/*
 * Holds the smart-fan settings for one control: an index, a list of curve points, an optional
 * temperature tolerance and an optional critical point. The setter and getter keep the point list
 * non-null, so callers can enumerate it without a null check. The tolerance and critical point
 * stay null when they are not given.
 */
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    public class IOControllerSmartFanData
    {
        public short ControlIndex { get; set; }

        private List<FanCurvePoint> pointList = new List<FanCurvePoint> { };
        public List<FanCurvePoint> PointList
        {
            get
            {
                if (pointList == null)
                    return new List<FanCurvePoint>();
                else
                    return pointList;
            }
            // Null is replaced by a new empty list, so the constructor's default ptList of null
            // gives an empty curve.
            set
            {
                if (value != null)
                {
                    pointList = value;
                }
                else
                {
                    pointList = new List<FanCurvePoint>();
                }
            }
        }

        private short? temperatureTolerance;

        public short? TemperatureTolerance
        {
            get { return temperatureTolerance; }
            set { temperatureTolerance = value; }
        }

        private FanCriticalPoint criticalPoint;

        public FanCriticalPoint CriticalPoint
        {
            get { return criticalPoint; }
            set { criticalPoint = value; }
        }

        public IOControllerSmartFanData(short ctrlIndex, List<FanCurvePoint> ptList = null, short? tempTolerance = null, FanCriticalPoint critPoint = null)
        {
            ControlIndex = ctrlIndex;
            PointList = ptList;
            TemperatureTolerance = tempTolerance;
            // This stays null when critPoint is omitted. The FanCriticalPoint defaults apply only
            // when a caller constructs one.
            CriticalPoint = critPoint;
        }
    }

    public class FanCriticalPoint
    {
        public short Temperature { get; set; }
        public short FanDuty { get; set; }
        public short Tolerance { get; set; }

        public FanCriticalPoint(short temperature = 99, short fanDuty = 100, short tolerance = 0)
        {
            Temperature = temperature;
            FanDuty = fanDuty;
            Tolerance = tolerance;
        }
    }
}

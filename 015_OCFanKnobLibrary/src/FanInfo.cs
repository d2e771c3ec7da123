/*
 * Maps one fan group to the controller fan indices that may drive it, plus a short-to-short table.
 * The constructor keeps the given references, and FanModeManager.LoadConfiguration later prunes
 * IndexList in place.
 */
using System.Collections.Generic;

namespace OCFanKnobLibrary
{
    public class FanInfo
    {
        public FanNameType NameType { get; set; }

        public List<FanIndex> IndexList { get; set; }

        public Dictionary<short, short> TemperatureWeightList { get; set; }

        public FanInfo(FanNameType nameType, List<FanIndex> indexList, Dictionary<short, short> temperatureWeightList)
        {
            this.NameType = nameType;
            this.IndexList = indexList;
            this.TemperatureWeightList = temperatureWeightList;
        }

        public FanInfo()
        {
            this.NameType = FanNameType.Cpu;
            this.IndexList = new List<FanIndex>();
            this.TemperatureWeightList = new Dictionary<short, short>();
        }
    }
}

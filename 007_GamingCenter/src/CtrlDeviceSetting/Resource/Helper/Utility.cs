using System.Linq;

namespace GamingCenter.CtrlDeviceSetting.Resource.Helper
{
    class Utility
    {
        /// <summary>Models without the Device Setting page; none is known.</summary>
        static readonly string[] NotSupportedModels = { };

        public static bool CheckNotSupport(string modelName)
        {
            return NotSupportedModels.Contains(modelName);
        }
    }
}

using System.Linq;

namespace GamingCenter.CtrlInternetSharing.Resource.Helper
{
    class CheckSupport
    {
        /// <summary>Models without Internet Sharing; none is known.</summary>
        static readonly string[] NotSupportedModels = { };

        public static bool IsNotSupport(string modelName)
        {
            return NotSupportedModels.Contains(modelName);
        }
    }
}

using System.Data.SqlClient;
using Alvovio.CSM.AssetSystem.Repository.Interfaces;
using Alvovio.CSM.AssetSystem.CoreLib.Interfaces;
using Alvovio.CSM.AssetSystem.AccessControl;
using Alvovio.CSM.AssetSystem.CoreLib.Helper;
using Alvovio.CSM.AssetSystem.FilterEngine.EngineConsts;
using Alvovio.CSM.AssetSystem.CoreLib.UserContextService;
using System;

using Alvovio.CSM.AssetSystem.DataAccess.DAOInterfaces;
using Alvovio.CSM.AssetSystem.DataAccess.Implementation;
using Alvovio.CSM.AssetSystem.AssetBizLayerInterfaces.Services;
using Alvovio.CSM.AssetSystem.ServiceLocator;
using Alvovio.AM.Business.OcilResultEvaluator.Interfaces;

namespace Alvovio.AM.Business.OcilResultEvaluator.Implementation
{
    /// <summary>
    /// Creates evaluators so callers depend only on IOcilResultEvaluator.
    /// </summary>
    public class OcilResultEvaluatorFactory : IOcilResultEvaluatorFactory
    {
        public IOcilResultEvaluator NewOcilDbResultEvaluator(Guid resultGuid)
        {
            return new OcilDbResultEvaluator(resultGuid);
        }
    }
}

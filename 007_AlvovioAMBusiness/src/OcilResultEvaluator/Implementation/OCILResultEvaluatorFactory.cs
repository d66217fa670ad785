/*
 * Creates result evaluators; its single method returns an OcilDbResultEvaluator bound to the given
 * result GUID.
 */
using System.Data.SqlClient;
using System;

using Alvovio.AM.Business.OcilResultEvaluator.Interfaces;

namespace Alvovio.AM.Business.OcilResultEvaluator.Implementation
{
    public class OcilResultEvaluatorFactory : IOcilResultEvaluatorFactory
    {
        public IOcilResultEvaluator NewOcilDbResultEvaluator(Guid resultGuid)
        {
            return new OcilDbResultEvaluator(resultGuid);
        }
    }
}

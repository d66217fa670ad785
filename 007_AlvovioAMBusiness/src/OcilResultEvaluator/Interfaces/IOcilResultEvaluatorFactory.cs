using System;

namespace Alvovio.AM.Business.OcilResultEvaluator.Interfaces
{
    /// <remarks>IOcilResultEvaluatorFactory</remarks>
    public interface IOcilResultEvaluatorFactory 
    {
        /// <summary>
        /// Create the OcilDbResultEvaluator for the result.
        /// </summary>
        /// <param name="resultGuid">The result guid.</param>
        /// <returns>Returns a IOcilResultEvaluator Object.</returns>
        /// <remarks>IOcilResultEvaluatorFactory</remarks>
        IOcilResultEvaluator NewOcilDbResultEvaluator(System.Guid resultGuid);
    }
}

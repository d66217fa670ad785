namespace Alvovio.AM.Business.OcilResultEvaluator.Interfaces
{
    /// <remarks>IOcilResultEvaluator</remarks>
    public interface IOcilResultEvaluator 
    {
        /// <summary>
        /// This method triggers the Evaluate of the Result Element Hierarchy.
        /// </summary>
        /// <remarks>IOcilResultEvaluator</remarks>
        void Evaluate();
    }
}
